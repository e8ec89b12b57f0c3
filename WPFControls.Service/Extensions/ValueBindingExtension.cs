/*
 * A XAML markup extension that packs a path, converter, converter parameter and mode into a
 * ValueBinding object instead of applying a binding. The receiving property gets that object, and
 * BindTo must be called later to attach it.
 */
namespace WPFControls.Service.Extensions
{
    using System;
    using System.Windows.Data;
    using System.Windows.Markup;
    using WPFControls.Service;

    public class ValueBindingExtension : MarkupExtension
    {
        public ValueBindingExtension()
        {
        }

        public ValueBindingExtension(string path)
        {
            Path = path;
        }

        /// <summary>
        /// ConstructorArgument ties Path to the constructor's path parameter, so XAML can supply
        /// the path positionally and write it back the same way.
        /// </summary>
        [ConstructorArgument("path")]
        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public BindingMode Mode { get; set; }

        /// <summary>
        /// Returns a new ValueBinding on every call; serviceProvider is not consulted.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var valueBinding = new ValueBinding
            {
                Converter = Converter,
                ConverterParameter = ConverterParameter,
                Path = Path,
                Mode = Mode
            };

            return valueBinding;
        }
    }
}
