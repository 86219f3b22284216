using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evtetix.Cvb.GevServer
{

    /// <summary>
    /// Represents the data stream of a server, used to send images and buffers.
    /// </summary>
    [DebuggerDisplay("ResendBuffers = {ResendBuffersCount}")]
    public class Stream
    {

        #region --- Fields ---

        #region Hide non-browsable fields in debugger

        /// <summary>
        /// Holds a strong reference to each native callback until it runs, so the garbage collector
        /// cannot collect a delegate that native code still calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly HashSet<GevServerLib.EventDelegate> _nativeCallbacks = new HashSet<GevServerLib.EventDelegate>();

        #endregion Hide non-browsable fields in debugger

        #endregion --- Fields ---

        #region --- Lifecycle ---

        /// <exclude />
        internal Stream(GevServer parent)
        {
            Parent = parent;
        }

        #endregion --- Lifecycle ---

        /// <summary>
        /// Gets the server owning this object.
        /// </summary>
        public GevServer Parent { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <c>Stream</c> is running.
        /// </summary>
        public Boolean IsRunning { get { return Parent.State == GevServerState.AcquisitionEnabled; } }

        /// <summary>
        /// Gets or sets the number of buffers to keep for resending requested packets.
        /// </summary>
        /// <exception cref="ObjectDisposedException">This instance is disposed.</exception>
        /// <exception cref="CvbException">the underlying command did not succeed.</exception>
        /// <remarks>
        /// Values above any threshold will cause old buffers to be reused with new ID's. A value of zero indicates
        /// that the calling application will keep track of image IDs and the relation to IDs on the GigE bus from
        /// the packet requests and will then itself make sure that resend buffers are available if needed.
        /// </remarks>
        public Int32 ResendBuffersCount
        {
            get { return Native.Call<Int32>(Parent, GevServerLib.GetPacketResendBuffers); }
            set { Native.Call(Parent, handle => GevServerLib.SetPacketResendBuffers(handle, value)); }
        }


        #region --- Functions ---

        #region -- Send --

        /// <summary>
        /// Sends the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageReleased">The image released action.</param>
        /// <exception cref="ObjectDisposedException">The server is disposed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="image"/> is null.</exception>
        public void Send(Image image, Action imageReleased = null)
        {
            // A negative result is an error code; zero or positive counts as success, matching
            // TrySend.
            Int32 result = InnerSend(image, imageReleased);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, GevServerLib.GetLastErrorMessage());
            }
        }

        /// <summary>
        /// Sends the specified image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="imageReleased">The image released action.</param>
        /// <returns>
        /// <see langword="true" /> if the operation succeeded; otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ObjectDisposedException">The server is disposed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="image"/> is null.</exception>
        public Boolean TrySend(Image image, Action imageReleased = null)
        {
            return InnerSend(image, imageReleased) >= 0;
        }

        private Int32 InnerSend(Image image, Action imageReleased)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException("GevServer");
            if (image == null)
                throw new ArgumentNullException("image");

            // Must be created before the native call so the delegate is already rooted when the
            // release notification can arrive.
            var callback = WrapUserCallback(imageReleased);

            // A null release action passes a null callback, so no delegate is kept for that image.
            return GevServerLib.SendImage(Parent.Handle, image.Handle, callback, IntPtr.Zero);
        }

        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="bufferDescription">The buffer description.</param>
        /// <param name="basePtr">The base pointer.</param>
        /// <param name="bufferSize">The buffer size.</param>
        /// <param name="bufferReleased">The buffer released action.</param>
        /// <exception cref="ObjectDisposedException">The server is disposed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bufferReleased"/> is null.</exception>
        public void Send(ImageBufferDescription bufferDescription, IntPtr basePtr, Int64 bufferSize, Action bufferReleased)
        {
            Int32 result = InnerSend(bufferDescription, basePtr, bufferSize, bufferReleased);
            if (result < 0)
            {
                throw CvbException.FromCvbResult(result, GevServerLib.GetLastErrorMessage());
            }
        }

        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="bufferDescription">The buffer description.</param>
        /// <param name="basePtr">The base pointer.</param>
        /// <param name="bufferSize">The buffer size.</param>
        /// <param name="bufferReleased">The buffer released action.</param>
        /// <returns>
        /// <see langword="true" /> if the operation succeeded; otherwise <see langword="false" />.
        /// </returns>
        /// <exception cref="ObjectDisposedException">The server is disposed.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="bufferReleased"/> is null.</exception>
        public Boolean TrySend(ImageBufferDescription bufferDescription, IntPtr basePtr, Int64 bufferSize, Action bufferReleased)
        {
            return InnerSend(bufferDescription, basePtr, bufferSize, bufferReleased) >= 0;
        }

        private Int32 InnerSend(ImageBufferDescription description, IntPtr basePtr, Int64 bufferSize, Action bufferReleased)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException("GevServer");
            // Unlike the image overload, a release action is required here, because the caller
            // owns the memory at basePtr and has to learn when it may be reused.
            if (bufferReleased == null)
                throw new ArgumentNullException("bufferReleased");

            var callback = WrapUserCallback(bufferReleased);

            // The chunk description carries its own header type, so it is sent with that header
            // instead of the plain image header.
            if (description is ChunkImageBufferDescription)
            {
                var chunkHeader = ((ChunkImageBufferDescription)description).ChunkImageDataBlock;
                // A header copy is passed by reference, so the native side cannot change the
                // description the caller holds.
                return GevServerLib.SendBlock(Parent.Handle, ref chunkHeader, basePtr, (UIntPtr)bufferSize, callback, IntPtr.Zero);
            }
            else
            {
                var header = description.ImageDataBlock;
                return GevServerLib.SendBlock(Parent.Handle, ref header, basePtr, (UIntPtr)bufferSize, callback, IntPtr.Zero);
            }
        }



        /// <summary>
        /// Returns null for a null action; otherwise the wrapper removes itself from the rooted set
        /// on its first call, so each callback runs once and is then released.
        /// </summary>
        private GevServerLib.EventDelegate WrapUserCallback(Action action)
        {
            GevServerLib.EventDelegate wrapper = null;
            if (action != null)
            {
                wrapper = _ =>
                {
                    try
                    {
                        // Removal comes first so the wrapper is unrooted even if the user action
                        // throws.
                        lock (_nativeCallbacks) _nativeCallbacks.Remove(wrapper);
                        action.Invoke();
                    }
                    catch { }
                };
                lock (_nativeCallbacks) _nativeCallbacks.Add(wrapper);
            }
            return wrapper;
        }

        #endregion -- Send --

        #endregion --- Functions ---

    }
}
