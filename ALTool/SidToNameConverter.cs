/*
 * WPF binding converter between a SID string and an account name. It maps a SID to a name through
 * ServiceUtils.ResolveSID, and a name back to a SID through Windows account translation. Any
 * failure is traced and yields an empty string.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using ALTool.Clients;

namespace ALTool
{
	[ValueConversion(typeof(string), typeof(string))]
	class SidToNameConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return ServiceUtils.ResolveSID((string)value);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("{0}\n{1}", ex.Message, ex.StackTrace);
				return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Translate throws when the name cannot be mapped to an account, and a non-string
				// value fails the cast; both end in the catch below.
				return new System.Security.Principal.NTAccount((string)value).Translate(typeof(System.Security.Principal.SecurityIdentifier)).Value;
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("{0}\n{1}", ex.Message, ex.StackTrace);
				return string.Empty;
			}
		}

		#endregion
	}
}
