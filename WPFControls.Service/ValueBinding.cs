/*
 * Holds binding settings so they can be applied later to any dependency property; each BindTo call
 * builds a fresh WPF Binding from them.
 */
namespace WPFControls.Service
{
    using System.Windows;
    using System.Windows.Data;

    public class ValueBinding
    {
        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public BindingMode Mode { get; set; }

        public ValueBinding()
        {
            Mode = BindingMode.Default;
        }

        /// <summary>
        /// The Binding has no Source, so Path resolves against the target's DataContext. Calling
        /// BindTo again on the same property replaces the binding already set there.
        /// </summary>
        public void BindTo(DependencyObject targetObject, DependencyProperty targetProperty)
        {
            var binding = new Binding();
            binding.Path = new PropertyPath(Path);
            binding.Mode = Mode;
            binding.Converter = Converter;
            binding.ConverterParameter = ConverterParameter;
            BindingOperations.SetBinding(targetObject, targetProperty, binding);
        }
    }
}
