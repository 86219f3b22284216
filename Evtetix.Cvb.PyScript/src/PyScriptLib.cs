/*
 * Declares the P/Invoke entry points of the native CVPyScript library. Every one returns an int
 * status, and Context treats a negative status as failure and raises it through
 * SystemInfo.ThrowLastError. Results come back through out parameters as native handles. The calls
 * that take strings for contexts and attributes come in two forms: an Ansi one and a W one
 * marshalled as UTF-16. Context picks between the two through StringUtilities.UnmanagedStringCall.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable RCS1163     // remove unused parameter -> that's part of the interface to keep it alike c++ side

namespace Evtetix.Cvb.PyScript
{
    internal static class PyScriptLib
    {
        /// <summary>
        /// This is the library name without an extension; the runtime resolves the platform file
        /// name when the first call binds.
        /// </summary>
        const string PYSCRIPTLIB = "CVPyScript";

        /// <summary>
        /// version is passed by ref, so the native side writes the interpreter version into the
        /// caller's struct. Context's constructor rejects a zero context handle.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSCreateOrGetContext", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int CreateOrGetContext(ref InterpreterVersion version, out IntPtr context);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextGetItem", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ContextGetItem(IntPtr context, string name, out IntPtr obj);

        /// <summary>
        /// CharSet.Unicode marshals name as UTF-16 rather than as an Ansi code-page string.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextGetItemW", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int ContextGetItemW(IntPtr context, string name, out IntPtr obj);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextSysPathAppend", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ContextSysPathAppend(IntPtr context, string path);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextSysPathAppendW", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int ContextSysPathAppendW(IntPtr context, string path);

        /// <summary>
        ///   Evaluates a Python expression string.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextEval", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ContextEval(IntPtr context, string fileName, string code, out IntPtr obj);

        /// <summary>
        ///   Evaluates a Python expression string.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextEvalW", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int ContextEvalW(IntPtr context, string fileName, string code, out IntPtr obj);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextImport", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ContextImport(IntPtr context, string moduleName, out IntPtr obj);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSContextImportW", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int ContextImportW(IntPtr context, string moduleName, out IntPtr obj);

        /// <summary>
        /// SetLastError is false here as in every declaration, so the runtime does not capture the
        /// OS error code after the call.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjGetAttribute", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjGetAttribute(IntPtr inObj, string name, out IntPtr outObj);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjGetAttributeW", SetLastError = false, CharSet = CharSet.Unicode)]
        public static extern int ObjGetAttributeW(IntPtr inObj, string name, out IntPtr outObj);

        /// <summary>
        /// args is a native handle rather than a managed array; outObj receives the result of the
        /// call.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjRun", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjRun(IntPtr inObj, IntPtr args, out IntPtr outObj);

        /// <summary>
        /// count is a pointer-sized unsigned value, matching the UIntPtr index that ObjElementSet
        /// and ObjElementGet take.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjElementCount", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjElementCount(IntPtr obj, out UIntPtr count);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjElementSet", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjElementSet(IntPtr container, UIntPtr index, IntPtr obj);

        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjElementGet", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjElementGet(IntPtr container, UIntPtr index, out IntPtr obj);

        /// <summary>
        /// type selects how the size bytes at buffer are read when the object is created inside
        /// context.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSCreateObj", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int CreateObj(IntPtr context, CVPYSObjType type, IntPtr buffer, UIntPtr size, out IntPtr obj);

        /// <summary>
        /// type and size are passed by ref, so the native side can write both back to the caller.
        /// </summary>
        [DllImport(PYSCRIPTLIB, EntryPoint = "CVPYSObjToBuffer", SetLastError = false, CharSet = CharSet.Ansi)]
        public static extern int ObjToBuffer(IntPtr obj, ref CVPYSObjType type, IntPtr buffer, ref UIntPtr size);
    }
}
