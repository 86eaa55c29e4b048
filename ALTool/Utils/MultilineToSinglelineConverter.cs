/*
 * Binding converter that flattens text onto one line for display; null or empty values pass
 * through, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ALTool.Utils
{
	/// <summary>
	/// <see cref="IValueConverter.Convert"/> replaces all end-of-line charactets with white spaces.
	/// </summary>
	[ValueConversion(typeof(string), typeof(string))]
	class MultilineToSinglelineConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var msg = value as string;

			if (string.IsNullOrEmpty(msg))
				return value;

			// Environment.NewLine is replaced first so a "\r\n" pair becomes one space; any
			// remaining bare "\n" is then replaced. On Windows, "a\r\nb\nc" gives "a b c".
			return msg.Replace(Environment.NewLine, " ").Replace('\n', ' ');
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
