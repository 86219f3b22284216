using System;
using System.Windows;
using System.Windows.Data;

namespace Evtetix.Cvb.Wpf
{
    /// <summary>
    /// Watches one dependency property of a source object through a one-way binding and reports
    /// each change with the old and the new value. Dispose removes the binding.
    /// </summary>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        private readonly WeakReference _propertySource;

        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
        {
            _propertySource = new WeakReference(propertySource);
            var binding = new Binding { Path = new PropertyPath(property), Mode = BindingMode.OneWay, Source = propertySource };
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        /// <summary>
        /// Gets the watched object, or null once it has been collected.
        /// </summary>
        public DependencyObject PropertySource
        {
            get { return _propertySource.Target as DependencyObject; }
        }

        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(object), typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, OnValueChanged));

        public event EventHandler<PropertyValueChangedEventArgs<object>> ValueChanged;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var notifier = (PropertyChangeNotifier)d;
            notifier.ValueChanged?.Invoke(notifier, new PropertyValueChangedEventArgs<object>(e.OldValue, e.NewValue));
        }

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
