using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace PackageAssistant.ValueConverters
{
    /// <summary>
    /// A converter that XAML can use directly as a markup extension; one shared instance per type.
    /// </summary>
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter
        where T : class, new()
    {
        private static T mConverter;

        public override object ProvideValue(IServiceProvider serviceProvider)
            => mConverter ??= new T();

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
