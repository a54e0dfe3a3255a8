/*
 * Base for the attached properties: each Parent type registers one attached property named Value
 * of type Property, and its single Parent instance handles the changes. OnValueChanged runs when
 * the value changes; OnValueUpdated runs on every set, even when the value stays the same.
 */
using System.Windows;

namespace PackageAssistant.AttachedProperties
{
    public abstract class BaseAttachedProperty<Parent, Property>
        where Parent : new()
    {
        /// <summary>
        /// The one instance of the Parent type that handles the value changes
        /// </summary>
        public static Parent Instance { get; private set; } = new Parent();

        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value",
            typeof(Property),
            typeof(BaseAttachedProperty<Parent, Property>),
            new UIPropertyMetadata(default(Property), OnValuePropertyChanged, OnValuePropertyUpdated));

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => (Instance as BaseAttachedProperty<Parent, Property>)?.OnValueChanged(d, e);

        // A coerce callback is called on every set, so it also reports unchanged values.
        private static object OnValuePropertyUpdated(DependencyObject d, object value)
        {
            (Instance as BaseAttachedProperty<Parent, Property>)?.OnValueUpdated(d, value);

            return value;
        }

        public static Property GetValue(DependencyObject d) => (Property)d.GetValue(ValueProperty);

        public static void SetValue(DependencyObject d, Property value) => d.SetValue(ValueProperty, value);

        public virtual void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public virtual void OnValueUpdated(DependencyObject sender, object value)
        {
        }
    }
}
