/*
 * Binding converter that shows UTC date-times in local time and turns edited values back to UTC.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ALTool.Utils
{
	[ValueConversion(typeof(DateTime), typeof(DateTime))]
	class UTCDateTimeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return null;

			DateTime result = (DateTime)value;
			// Local and Unspecified values are returned unchanged.
			if (result.Kind == DateTimeKind.Utc)
				return result.ToLocalTime();

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DateTime result = (DateTime)value;
			if (result.Kind == DateTimeKind.Utc)
				return result;

			// ToUniversalTime treats an Unspecified value as local time.
			return result.ToUniversalTime();
		}
	}
}
