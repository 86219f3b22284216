using System;
using Evtetix.Cvb;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;
using Version = System.Version;

#pragma warning disable S3407               // irrelevant since we want to resolve by reference

#pragma warning disable RCS1110             // missing culture arg, required for releasing API
#pragma warning disable SA1618              // missing generic type comments, added in charge of summary

namespace Evtetix.Cvb.PyScript
{
    /// <summary>
    ///   Python script context.
    /// </summary>
    public sealed class Context : INativeHandle
    {
        /// <summary>
        /// Filled by the native creation call; InterpreterVersion builds a new System.Version from
        /// it on every read.
        /// </summary>
        readonly InterpreterVersion _version;

        /// <summary>
        /// Shared by every CreateOrGet call; assigned only after the native call succeeded.
        /// </summary>
        static Context _instance;

        /// <summary>
        ///   Returns the version of the Python interpreter being used.
        /// </summary>

        public Version InterpreterVersion => new Version(_version.Major, _version.Minor, _version.Micro);

        /// <summary>
        ///   Gets fired when the object gets disposed or destroyed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        #region INativeHandle Implementation

        readonly SafeCvbObjectHandle _handle;

        /// <summary>
        ///   Returns the native handle.
        /// </summary>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        ///   Returns whether the object has been disposed.
        /// </summary>
        public bool IsDisposed => _handle.IsInvalid;

        /// <summary>
        /// Only the explicit Dispose path releases the handle; the finalizer passes false and
        /// leaves the handle object untouched.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
                _handle.Dispose();
        }

        /// <summary>
        ///   Finalizer.
        /// </summary>
        ~Context()
        {
            Dispose(false);
        }

        /// <summary>
        ///   Releases the native context handle and its resources.
        /// </summary>
        /// <remarks>
        ///   When the Python interpreter gets terminated, all child instances of <see cref="PythonObject"/> are
        ///   invalidated and any further action referencing them will raise an exception.
        /// </remarks>
        public void Dispose()
        {
            // Subscribers are notified before the handle is released, so they can still use
            // Handle; a throwing handler is swallowed so the release always happens.
            try { ObjectDisposing?.Invoke(this); }
            catch { /* ignore */ }

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        ///   Creates a new context or fetches the existing one.
        /// </summary>
        public static Context CreateOrGet()
        {
            if (_instance is null || _instance.IsDisposed)
            {
                var version = new InterpreterVersion();
                // A negative return means failure; on success the native side has filled both the
                // version struct and the context pointer.
                if (PyScriptLib.CreateOrGetContext(ref version, out var ptr) < 0)
                    SystemInfo.ThrowLastError();

                // Cached only here, so a failed creation leaves _instance null and the next call
                // tries again.
                _instance = new Context(ptr, version);
            }

            return _instance;
        }

        /// <summary>
        /// A zero handle is rejected so no Context ever wraps a null native pointer.
        /// </summary>
        internal Context(IntPtr handle, InterpreterVersion version)
        {
            if (handle == IntPtr.Zero)
                throw new ArgumentNullException(nameof(handle));

            _version = version;
            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        ///   Appends the specified path to Python's path variable.
        /// </summary>
        /// <param name="path">The string path to append.</param>
        public void AppendSysPath(string path)
        {
            if (path is null)
                throw new ArgumentNullException(nameof(path));

            // Both the wide-character and the ANSI entry points are supplied; StringUtilities
            // decides which one runs.
            var result = StringUtilities.UnmanagedStringCall(
                () => PyScriptLib.ContextSysPathAppendW(Handle, path),
                () => PyScriptLib.ContextSysPathAppend(Handle, path)
            );

            if (result < 0)
                SystemInfo.ThrowLastError();
        }

        /// <summary>
        ///   Returns the value for the specified item.
        /// </summary>
        /// <param name="itemName">The item name to fetch.</param>
        public PythonObject GetItem(string itemName)
        {
            if (itemName is null)
                throw new ArgumentNullException(nameof(itemName));

            // Initialised because the out assignment happens inside a lambda, which the compiler
            // cannot count as definite assignment before the read below.
            IntPtr handle = IntPtr.Zero;

            var result = StringUtilities.UnmanagedStringCall(
                () => PyScriptLib.ContextGetItemW(Handle, itemName, out handle),
                () => PyScriptLib.ContextGetItem(Handle, itemName, out handle)
            );

            if (result < 0)
                SystemInfo.ThrowLastError();

            return new PythonObject(handle);
        }

        /// <summary>
        ///   Imports the specified module.
        /// </summary>
        /// <param name="moduleName">The string module name to import.</param>
        public PythonObject Import(string moduleName)
        {
            if (moduleName is null)
                throw new ArgumentNullException(nameof(moduleName));

            IntPtr handle = IntPtr.Zero;

            var result = StringUtilities.UnmanagedStringCall(
                () => PyScriptLib.ContextImportW(Handle, moduleName, out handle),
                () => PyScriptLib.ContextImport(Handle, moduleName, out handle)
            );

            if (result < 0)
                SystemInfo.ThrowLastError();

            return new PythonObject(handle);
        }

        /// <summary>
        ///   Evaluates the given string expressions.
        /// </summary>
        /// <param name="code">The string expression.</param>
        /// <param name="fileName">The name of the file for the start line of the expression. This name is used in error messages.</param>
        public PythonObject Eval(string code, string fileName = "<string>")
        {
            if (code is null)
                throw new ArgumentNullException(nameof(code));

            // An explicit null gets the same default as an omitted argument, because the native
            // side uses this name in error messages.
            fileName = fileName ?? "<string>";

            IntPtr result = IntPtr.Zero;

            var errorCode = StringUtilities.UnmanagedStringCall(
                () => PyScriptLib.ContextEvalW(Handle, fileName, code, out result),
                () => PyScriptLib.ContextEval(Handle, fileName, code, out result)
            );

            if (errorCode < 0)
                SystemInfo.ThrowLastError();

            return new PythonObject(result);
        }
    }
}
