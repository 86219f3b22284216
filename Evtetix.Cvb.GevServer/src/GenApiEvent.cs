namespace Evtetix.Cvb.GevServer
{
    using System;

    /// <summary>
    /// Encapsulates a GenApi event.
    /// </summary>
    public class GenApiEvent
    {
        /// <summary>
        /// Only created inside the assembly. IsActive is not cached: each read queries the server
        /// handle reached through Parent.Parent for this Token.
        /// </summary>
        internal GenApiEvent(MessageChannel parent, UInt16 token)
        {
            Parent = parent;
            Token = token;
        }

        /// <summary>
        /// Gets access to the <see cref="MessageChannel"/> that produced this event.
        /// </summary>
        public MessageChannel Parent { get; private set; }

        /// <summary>
        /// GenApi event token.
        /// </summary>
        [CLSCompliant(false)]
        public UInt16 Token { get; private set; }

        /// <summary>
        /// Gets a value indicating the event activation state.
        /// </summary>
        public bool IsActive => Native.Call<bool>(Parent.Parent, (IntPtr handle, out bool isActive) =>
            GevServerLib.IsGenApiEventActive(handle, Token, out isActive));
    }
}
