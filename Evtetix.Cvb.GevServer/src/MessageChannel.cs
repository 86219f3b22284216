using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evtetix.Cvb.Collections.Generic;

namespace Evtetix.Cvb.GevServer
{

    /// <summary>
    /// Represents the message channel of a server, used to send GenApi events.
    /// </summary>
    [DebuggerDisplay("GenApi events = {Events.Count}")]
    public class MessageChannel
    {

        #region --- Fields ---

        #region Hide non-browsable fields in debugger

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ReadOnlyDictionary<String, GenApiEvent> _events;

        #endregion Hide non-browsable fields in debugger

        #endregion --- Fields ---

        #region --- Lifecycle ---

        /// <exclude />
        internal MessageChannel(GevServer parent)
        {
            Parent = parent;
            _events = new ReadOnlyDictionary<String, GenApiEvent>(new Dictionary<String, GenApiEvent>());
        }

        #endregion --- Lifecycle ---

        /// <summary>
        /// Gets the server owning this object.
        /// </summary>
        public GevServer Parent { get; private set; }

        /// <summary>
        /// Gets a read-only dictionary containing GenApi Events defined for this server.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public IDictionary<String, GenApiEvent> Events { get { return _events; } }


        #region --- Functions ---

        #region -- CreateGenApiEvent --

        /// <summary>
        /// Creates the specified GenApi Event.
        /// </summary>
        /// <param name="name">The event name.</param>
        /// <param name="nameSpace">The event name space.</param>
        /// <exception cref="ObjectDisposedException">The underlaying object is disposed.</exception>
        /// <exception cref="CvbException">The underlaying command did not succeed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null.</exception>
        /// <returns>A <see cref="GenApiEvent"/>.</returns>
        public GenApiEvent CreateGenApiEvent(String name, Namespace nameSpace)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Filled by the native registration; Native.Call throws before the event is created if
            // registration fails.
            UInt16 token = 0;
            Native.Call(Parent, handle => GevServerLib.RegisterGenApiEvent(handle, name, (Int32)nameSpace, out token));

            var genApiEvent = new GenApiEvent(this, token);
            // Adding to the wrapped dictionary bypasses the read-only view; a duplicate name
            // throws ArgumentException after the event was already registered natively.
            _events.Dictionary.Add(name, genApiEvent);

            return genApiEvent;
        }

        #endregion -- CreateGenApiEvent --

        #region -- Send --

        /// <summary>
        /// Sends the specified event.
        /// </summary>
        /// <param name="genApiEvent">The event.</param>
        /// <exception cref="ObjectDisposedException">The message channel is disposed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="genApiEvent"/> is null.</exception>
        public void Send(GenApiEvent genApiEvent)
        {
            if (genApiEvent == null)
                throw new ArgumentNullException("genApiEvent");

            Int32 result = InnerSend(genApiEvent.Token);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, GevServerLib.GetLastErrorMessage());
            }
        }

        /// <summary>
        /// Sends the specified event.
        /// </summary>
        /// <param name="genApiEvent">The event.</param>
        /// <returns>
        /// <see langword="true"/> if the operation succeeded; otherwise <see langword="false"/>.
        /// </returns>
        /// <exception cref="ObjectDisposedException">
        /// The message channel is disposed.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="genApiEvent"/> is null.</exception>
        public Boolean TrySend(GenApiEvent genApiEvent)
        {
            if (genApiEvent == null)
                throw new ArgumentNullException("genApiEvent");
            // Only the token is sent; the event object itself is not checked to belong to this
            // channel.
            return InnerSend(genApiEvent.Token) >= 0;
        }


        private Int32 InnerSend(UInt16 token)
        {
            // Checked on every send because the server may be disposed after the event was
            // created.
            if (Parent.IsDisposed)
                throw new ObjectDisposedException(Parent.GetType().Name);
            return GevServerLib.SendEvent(Parent.Handle, token);
        }

        #endregion -- Send --

        #endregion --- Functions ---
    }
}
