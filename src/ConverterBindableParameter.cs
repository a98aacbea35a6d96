/*
 * A XAML markup extension that lets an IValueConverter take a parameter that is itself bound,
 * which a plain Binding's ConverterParameter cannot do. ProvideValue puts the main Binding and the
 * optional ConverterParameter binding into one MultiBinding. A private adapter then unpacks
 * values[0] as the value and values[1] as the parameter before calling the single-value converter.
 * Binding must be set before ProvideValue runs, because its Mode is written there.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace AutotuningModule
{    
    /// <summary>
    /// Element content written inside the extension in XAML is assigned to Binding.
    /// </summary>
    [ContentProperty("Binding")]
    public class ConverterBindableParameter : MarkupExtension
    {
        public Binding Binding { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public Binding ConverterParameter { get; set; }

        [ContentProperty("Converter")]
        private class MultiValueConverterAdapter : IMultiValueConverter
        {
            /// <summary>
            /// Cached from the last Convert call, because ConvertBack only receives the target
            /// value and never sees the parameter binding's value; stays null when there is no
            /// parameter binding.
            /// </summary>
            private object lastParameter;
            public IValueConverter Converter { get; set; }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                if (Converter == null)
                {
                    // With no converter the main binding's value passes through unchanged.
                    return values[0];
                }

                if (values.Length > 1)
                {
                    lastParameter = values[1];
                }
                return Converter.Convert(values[0], targetType, lastParameter, culture);
            }
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                if (Converter == null)
                {
                    return new[] { value };
                }
                // Returns a one-element array, so only the main binding's source is written back;
                // the parameter binding is OneWay and gets no value.
                return new[] { Converter.ConvertBack(value, targetTypes[0], lastParameter, culture) };
            }
        }

        public ConverterBindableParameter() { }
        public ConverterBindableParameter(string path)
        {
            this.Binding = new Binding(path);
        }
        public ConverterBindableParameter(Binding binding)
        {
            this.Binding = binding;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var multiBinding = new MultiBinding();

            // Sets Mode on the caller's Binding object itself, so a Binding shared with other
            // places changes there too.
            Binding.Mode = this.Mode;
            multiBinding.Bindings.Add(Binding);

            if (ConverterParameter != null)
            {
                //  Not supporting TwoWay  
                ConverterParameter.Mode = BindingMode.OneWay;
                // The parameter is re-read as soon as its source property changes, which in turn
                // makes Convert run again.
                ConverterParameter.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                multiBinding.Bindings.Add(ConverterParameter);
            }

            var adapter = new MultiValueConverterAdapter
            {
                Converter = this.Converter
            };

            multiBinding.Converter = adapter;

            // Returns the MultiBinding's own result, so the target property gets a multi-binding
            // expression and not a fixed value.
            return multiBinding.ProvideValue(serviceProvider);
        }
    }
}
