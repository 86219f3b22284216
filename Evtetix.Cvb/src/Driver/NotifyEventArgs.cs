using System;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// <see cref="EventArgs"/> for the <see cref="AcquisitionEngine.EventReceived"/>
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates a new <see cref="NotifyEventArgs"/>.
        /// </summary>
        /// <param name="value"></param>
        public NotifyEventArgs(object value)
        {
            // The value can be any object, including null.
            Value = value;
        }

        /// <summary>
        /// Gets the actual event notification value.
        /// </summary>
        public object Value { get; private set; }
    }
}
