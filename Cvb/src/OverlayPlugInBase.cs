using System;
using System.Runtime.InteropServices;

namespace Cvb
{
    /// <summary>
    /// Base class for Overlay PlugIns.
    /// </summary>
    public abstract class OverlayPlugInBase : IDisposable
    {
        #region Private Fields

        private Type _structType = null;
        private IntPtr _pData = IntPtr.Zero;

        #endregion

        #region Protected Constructor

        /// <summary>
        /// Initializes the static wrapper class for the Overlay PlugIn.
        /// </summary>
        /// <param name="structType">Struct type for the PlugIn.</param>
        protected OverlayPlugInBase(Type structType)
        {
            _structType = structType;
        }

        #endregion

        #region ToIntPtr Method

        /// <summary>
        /// Converts the static wrapper of the PlugIn to an IntPtr.
        /// The memory for all nested data is allocated behind the struct.
        /// </summary>
        /// <returns>IntPtr with the PlugIn data.</returns>
        public IntPtr ToIntPtr()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            // get size of struct
            int structSize = Marshal.SizeOf(_structType);

            // allocate memory for struct
            IntPtr pStruct = Marshal.AllocHGlobal(structSize);

            // If copying fails, the previously stored data stays in place and the new block is
            // freed.
            try
            {
                // copy struct
                CopyStruct(pStruct);
            }
            catch
            {
                // free struct memory in case of an error
                Marshal.FreeHGlobal(pStruct);

                throw;
            }

            // destroy old data
            DestroyData();

            // store pointer to newly allocated struct
            _pData = pStruct;

            // copy struct to a byte array
            byte[] structBytes = new byte[structSize];
            // The returned block is a shallow byte copy, so its nested pointers still refer to
            // memory owned through _pData. They become invalid on the next ToIntPtr call or on
            // disposal. This object never frees the returned block itself.
            Marshal.Copy(_pData, structBytes, 0, structSize);

            // allocate memory for structure
            IntPtr pExternPlugInData = Marshal.AllocHGlobal(structSize);

            // copy byte array to allocated unmanaged memory
            Marshal.Copy(structBytes, 0, pExternPlugInData, structSize);

            // return pointer to unmanaged memory
            return pExternPlugInData;
        }

        /// <summary>
        /// Copy the data of the PlugIn to the IntPtr.
        /// </summary>
        /// <param name="pData">IntPtr for the static wrapper class of the PlugIn.</param>
        protected abstract void CopyStruct(IntPtr pData);

        #endregion

        #region Destructor

        /// <summary>
        /// Destroys data if needed and cleans up.
        /// </summary>
        ~OverlayPlugInBase()
        {
            // The finalizer still releases the unmanaged memory when Dispose was never called.
            Dispose(false);
        }

        #endregion

        #region IDisposable Member

        /// <summary>
        /// Cleans up the unmanaged data.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The memory is already freed, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region DestroyData Method

        /// <summary>
        /// Destroys nested data in the struct but NOT the struct itself.
        /// </summary>
        private void DestroyData()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(this.GetType().Name);

            if (_pData != IntPtr.Zero)
            {
                // Frees the nested allocations made by CopyStruct before the block holding them is
                // released.
                Marshal.DestroyStructure(_pData, _structType);

                // free allocated unmanaged memory
                Marshal.FreeHGlobal(_pData);

                _pData = IntPtr.Zero;
            }
        }

        #endregion

        #region IsDisposed

        /// <summary>
        /// Returns True if <see cref="Dispose()"></see> was called.
        /// </summary>
        public bool IsDisposed
        {
            // A null struct type marks the object as disposed, so one constructed with null counts
            // as disposed from the start.
            get { return _structType == null; }
        }

        #endregion

        #region Protected Dispose Method

        /// <summary>
        /// Cleans up the unmanaged data.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            DestroyData();

            // Cleared only after DestroyData, because DestroyData throws once the object counts as
            // disposed.
            _structType = null;
        }

        #endregion
    }
}
