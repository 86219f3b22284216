using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Carries the value of a property before and after a change.
    /// </summary>
    /// <typeparam name="T">Type of the property.</typeparam>
    public class PropertyValueChangedEventArgs<T> : EventArgs
    {
        public PropertyValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Gets the value before the change.
        /// </summary>
        public T OldValue { get; private set; }

        /// <summary>
        /// Gets the value after the change.
        /// </summary>
        public T NewValue { get; private set; }
    }
}
