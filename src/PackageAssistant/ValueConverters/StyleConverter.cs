/*
 * Looks up an application resource by the bound string key and returns it as a Style; converting
 * back is not supported.
 */
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using System;
using System.Globalization;
using System.Windows;

namespace PackageAssistant.ValueConverters
{
    public class StyleConverter : BaseValueConverter<StyleConverter>
    {
        public override object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A missing key yields null, while a found resource that is not a Style throws on the
            // cast.
            return (Style) Application.Current.TryFindResource(value as string);
        }

        public override object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
