using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Provides data for the <see cref="Camera.ConnectionStateChanged"/> event.
    /// </summary>
    public class ConnectionStateChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionStateChangeEventArgs"/> class.
        /// </summary>
        /// <param name="oldState">The state before change.</param>
        /// <param name="newState">The new state.</param>
        public ConnectionStateChangeEventArgs(ConnectionState oldState, ConnectionState newState)
        {
            // Both states are stored exactly as given. There is no check that they differ.
            OldState = oldState;
            NewState = newState;
        }

        /// <summary>
        /// Gets the old connection state.
        /// </summary>
        public ConnectionState OldState { get; private set; }

        /// <summary>
        /// Gets the new connection state.
        /// </summary>
        public ConnectionState NewState { get; private set; }
    }
}
