/*
 * Tells a binding whether the name of a DevicePageType value equals the string converter
 * parameter; converting back is not supported.
 */
using PackageAssistant.Data.Enums;
using System;
using System.Globalization;

namespace PackageAssistant.ValueConverters
{
    public class DevicePageItemCheckerConverter : BaseValueConverter<DevicePageItemCheckerConverter>
    {
        public override object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A value that is not a DevicePageType throws on the cast; the comparison is ordinal
            // and case-sensitive, and a null parameter gives false.
            string valueString = ((DevicePageType) value).ToString();
            string parameterString = (string) parameter;

            return valueString.Equals(parameterString);
        }

        public override object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
