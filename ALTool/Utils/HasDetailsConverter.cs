using System;
using System.Globalization;
using System.Windows.Data;
using ALTool.ALService;
using ALTool.Clients;

namespace ALTool.Utils
{
	/// <summary>
	/// Tells whether the account has investigation details, as the shared ExaminationClient knows
	/// them. Conversion is one-way only.
	/// </summary>
	[ValueConversion(typeof(ALObjData), typeof(bool))]
	class HasDetailsConverter : IValueConverter
	{
		public static ExaminationClient ExaminationClient { get; set; }

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var obj = value as ALObjData;
			return obj != null && ExaminationClient != null && ExaminationClient.HasDetails(obj);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
