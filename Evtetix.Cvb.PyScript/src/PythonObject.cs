/*
 * Wraps native Python script objects behind a disposable handle and converts values in both
 * directions between managed CVB types and those objects. Creation dispatches on the value's kind
 * (string, native handle, enum, primitive, struct), serializes it into a temporary unmanaged
 * buffer and passes that with a CVPYSObjType tag to PyScriptLib.CreateObj. Readback in As<T> and
 * ReadStringFromNative uses ObjToBuffer twice: once with a null buffer to learn the size, then
 * again into a buffer of that size. TypeMap is the shared lookup from managed handle or struct
 * types to native type tags, and As<T> also searches it in reverse. Every failing native call
 * returns a negative code and is turned into an exception through SystemInfo.ThrowLastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.PyScript
{
    public partial class PythonObject : INativeHandle, IDisposable
    {
        /// <summary>
        /// Owns the native object; IsDisposed reads its IsInvalid flag, and only the explicit
        /// Dispose path disposes it.
        /// </summary>
        private readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Raised from Dispose with this instance before the handle is released, so subscribers
        /// still see a valid Handle.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// The number of elements of this <see cref="PythonObject"/> instance if its the <see cref="PythonObjectType.TYPE_Tuple"/> type.
        /// Throws a <see cref="CVBException"/> if its another type.
        /// </summary>
        public int ElementCount
        {
            get
            {
                nuint value;
                // A negative return means the native side refused, for example when the object is
                // not a tuple, and the error is raised as an exception before value is used.
                if (PyScriptLib.ObjElementCount(Handle, out value) < 0)
                {
                    SystemInfo.ThrowLastError();
                }

                // The native count is an unsigned native size; it goes through uint before int, so
                // the result fits a 32-bit value.
                return (int)(uint)value;
            }
        }

        /// <summary>
        /// Raw native pointer passed to every PyScriptLib call on this instance.
        /// </summary>
        public IntPtr Handle
        {
            get { return _handle.NativeHandle; }
        }

        public bool IsDisposed
        {
            get { return _handle.IsInvalid; }
        }

        /// <summary>
        /// Only the disposing branch touches _handle; called with false from the finalizer, this
        /// method releases nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _handle.Dispose();
            }
        }

        ~PythonObject()
        {
            Dispose(false);
        }

        /// <summary>
        /// The event runs first and any exception it throws is swallowed, so a failing subscriber
        /// cannot stop the handle from being released.
        /// </summary>
        public void Dispose()
        {
            try
            {
                var handler = ObjectDisposing;
                if (handler != null)
                {
                    handler(this);
                }
            }
            catch
            {}

            // Disposes the handle, then removes the instance from finalization because its cleanup
            // has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rejects a zero pointer so every instance wraps a non-null handle; the factory methods
        /// rely on this to surface a native call that produced no object.
        /// </summary>
        internal PythonObject(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentNullException("handle");
            }

            _handle = new SafeCvbObjectHandle(handle);
        }

        /// <summary>
        /// Managed type to native type tag, used for both handles and structs. Several managed
        /// types share one tag, for example Image and WrappedImage, Point2D and Point2Dd, Rect and
        /// RectD, so a reverse lookup by tag is ambiguous.
        /// </summary>
        static readonly Dictionary<Type, CVPYSObjType> TypeMap = new Dictionary<Type, CVPYSObjType>
        {
            {typeof (Composite), CVPYSObjType.CVPYSOTY_Composite},
            {typeof (DensePointCloud), CVPYSObjType.CVPYSOTY_DensePointCloud},
            {typeof (SparsePointCloud), CVPYSObjType.CVPYSOTY_SparsePointCloud},
            {typeof (PointCloud), CVPYSObjType.CVPYSOTY_PointCloud},
            {typeof (Image), CVPYSObjType.CVPYSOTY_Image},
            {typeof (MultiPartImage), CVPYSObjType.CVPYSOTY_MultiPartImage},
            {typeof (WrappedImage), CVPYSObjType.CVPYSOTY_Image},
            {typeof (PfncBuffer), CVPYSObjType.CVPYSOTY_PfncBuffer},
            {typeof (Plane), CVPYSObjType.CVPYSOTY_Plane},
            {typeof (CompositeStream), CVPYSObjType.CVPYSOTY_CompositeStream},
            {typeof (ImageStream), CVPYSObjType.CVPYSOTY_ImageStream},
            {typeof (PointCloudStream), CVPYSObjType.CVPYSOTY_PointCloudStream},
            {typeof (GenICamDevice), CVPYSObjType.CVPYSOTY_GenICamDevice},
            {typeof (GenApi.BooleanNode), CVPYSObjType.CVPYSOTY_BooleanNode},
            {typeof (GenApi.CategoryNode), CVPYSObjType.CVPYSOTY_CategoryNode},
            {typeof (GenApi.CommandNode), CVPYSObjType.CVPYSOTY_CommandNode},
            {typeof (GenApi.EnumEntryNode), CVPYSObjType.CVPYSOTY_EnumEntryNode},
            {typeof (GenApi.EnumerationNode), CVPYSObjType.CVPYSOTY_EnumerationNode},
            {typeof (GenApi.FloatNode), CVPYSObjType.CVPYSOTY_FloatNode},
            {typeof (GenApi.FloatRegNode), CVPYSObjType.CVPYSOTY_FloatRegNode},
            {typeof (GenApi.IntRegNode), CVPYSObjType.CVPYSOTY_IntRegNode},
            {typeof (GenApi.IntegerNode), CVPYSObjType.CVPYSOTY_IntegerNode},
            {typeof (GenApi.NodeMap), CVPYSObjType.CVPYSOTY_NodeMap},
            {typeof (GenApi.SelectorNode), CVPYSObjType.CVPYSOTY_SelectorNode},
            {typeof (GenApi.StringNode), CVPYSObjType.CVPYSOTY_StringNode},
            {typeof (GenApi.StringRegNode), CVPYSObjType.CVPYSOTY_StringRegNode},
            {typeof (GenApi.ValueNode), CVPYSObjType.CVPYSOTY_ValueNode},
            {typeof (GenApi.Node), CVPYSObjType.CVPYSOTY_Node},
            {typeof (DataType), CVPYSObjType.CVPYSOTY_DataType},
            {typeof (Geometry2D.Circle), CVPYSObjType.CVPYSOTY_Circle},
            {typeof (AffineMatrix2D), CVPYSObjType.CVPYSOTY_AffineMatrix2D},
            {typeof (AffineMatrix3D), CVPYSObjType.CVPYSOTY_AffineMatrix3D},
            {typeof (Angle), CVPYSObjType.CVPYSOTY_Angle},
            {typeof (Cuboid), CVPYSObjType.CVPYSOTY_Cuboid},
            {typeof (Geometry2D.Line), CVPYSObjType.CVPYSOTY_Line2D},
            {typeof (Point2D), CVPYSObjType.CVPYSOTY_Point2D},
            {typeof (Point2Dd), CVPYSObjType.CVPYSOTY_Point2D},
            {typeof (Rect), CVPYSObjType.CVPYSOTY_Rect},
            {typeof (RectD), CVPYSObjType.CVPYSOTY_Rect},
            {typeof (Size2D), CVPYSObjType.CVPYSOTY_Size2D},
            {typeof (Size2Dd), CVPYSObjType.CVPYSOTY_Size2D},
            {typeof (Matrix2D), CVPYSObjType.CVPYSOTY_Matrix2D},
            {typeof(Matrix3DH), CVPYSObjType.CVPYSOTY_Matrix3DH },
            {typeof (Matrix3D), CVPYSObjType.CVPYSOTY_Matrix3D},
            {typeof (Point3Dd), CVPYSObjType.CVPYSOTY_Point3D},
            {typeof(Point3Df), CVPYSObjType.CVPYSOTY_Point3D },
            {typeof(Point3Dhd), CVPYSObjType.CVPYSOTY_Point3DH },
            {typeof(Point3Dhf), CVPYSObjType.CVPYSOTY_Point3DH },
            {typeof (Geometry3D.Plane), CVPYSObjType.CVPYSOTY_Plane3D},
        };
       
        /// <summary>
        /// Creates a <see cref="PythonObject"/> instance from CVB DOM object, such as primitives, handles or structures.
        /// </summary>
        public static PythonObject Create<T>(T value)
        {
            // Handle string first
            var stringValue = value as string;
            // Strings are checked before anything else so they are not sent through the
            // reference-type or value-type paths.
            if (stringValue != null)
            {
                return CreateString(stringValue);
            }

            // Handle reference types that implement INativeHandle next
            var handle = value as INativeHandle;
            // Handle objects are matched by their runtime type, which must be an exact key in
            // TypeMap; a subclass without its own entry makes GetHandleType throw
            // NotSupportedException.
            if (handle != null)
            {
                var type = GetHandleType(handle.GetType());
                return CreateFromHandle(handle, type);
            }

            // Check T type information last
            var tType = typeof(T);

            // From here on only the static type T is inspected, so a boxed value passed as
            // Create<object>(5) matches none of these branches and reaches the final throw;
            // ToPythonObject uses the runtime type instead.
            if (tType.IsEnum)
            {
             return CreateEnumDynamic(value);
            }

            if (IsPrimitiveType(tType))
            {
               return CreatePrimitiveDynamic(value);
            }

            // Any non-primitive struct lands here, including decimal? No: decimal was already
            // taken by IsPrimitiveType, so this branch sees only CVB structs and other user
            // structs.
            if (tType.IsValueType && !tType.IsPrimitive)
            {
                // If the registry promotes the value to another layout, the promoted value's own
                // runtime type drives both the marshalled size and the TypeMap lookup.
                if (StorageRegistry.TryPromoteForWrite(value, out var promoted))
                    return CreateFromStruct(promoted, promoted.GetType(),
                                            GetStructType(promoted.GetType()));
                // Without promotion T itself must have a TypeMap entry, otherwise GetStructType
                // throws NotSupportedException.
                return CreateFromStruct(value, tType, GetStructType(tType));
            }

            throw new NotSupportedException("Cannot create PythonObject from " + tType.FullName);
        }

        /// <summary>
        /// Creates a tuple with size empty slots to be filled through SetElement; 0 is accepted, a
        /// negative size throws.
        /// </summary>
        public static PythonObject MakeVoidTuple(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            // The tuple kind takes no data buffer; the element count travels in the size argument
            // instead of a byte length.
            return CreateCore(CVPYSObjType.CVPYSOTY_Tuple, IntPtr.Zero, (nuint)size);
        }

        /// <summary>
        /// Builds a tuple of args.Length slots and converts each argument with ToPythonObject, so a
        /// null entry becomes None and an existing PythonObject is stored as is.
        /// </summary>
        public static PythonObject MakeTuple(params object[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // An empty args array yields an empty tuple without any SetElement call.
            var result = MakeVoidTuple(args.Length);

            for (var i = 0; i < args.Length; i++)
            {
                var pyObj = ToPythonObject(args[i]);
                result.SetElement(i, pyObj);
            }

            return result;
        }

        /// <summary>
        /// None carries no payload, so both the buffer and the size are zero.
        /// </summary>
        public static PythonObject CreateNone()
        {
            return CreateCore(CVPYSObjType.CVPYSOTY_None, IntPtr.Zero, UIntPtr.Zero);
        }
        
        /// <summary>
        /// Sends the string through StringUtilities.UnmanagedStringCall with two builders, a UTF-16
        /// one tagged WString and a UTF-8 one tagged String, and checks the single result code it
        /// returns.
        /// </summary>
        private static PythonObject CreateString(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Captured by both lambdas; whichever builder runs writes the created object's handle
            // here.
            var objHandle = IntPtr.Zero;

            // Prefer WString if available
            var result = StringUtilities.UnmanagedStringCall(// WString
                                                            () =>
                                                            {
                                                                // StringToHGlobalUni copies the UTF-16 text into
                                                                // unmanaged memory, which the finally block frees
                                                                // after CreateObj has returned.
                                                                var ustr = Marshal.StringToHGlobalUni(value);
                                                                try
                                                                {
                                                                    // Length counts UTF-16 code units, so the byte size
                                                                    // is twice that and leaves out the terminator: "abc"
                                                                    // gives 6 bytes.
                                                                    var size = (nuint)(value.Length * 2);
                                                                    return PyScriptLib.CreateObj(Context.CreateOrGet().Handle, CVPYSObjType.CVPYSOTY_WString,
                                                                                                 ustr, size, out objHandle);
                                                                }
                                                                finally
                                                                {
                                                                    Marshal.FreeHGlobal(ustr);
                                                                }
                                                            },
                                                            // 1 byte string
                                                            () =>
                                                            {
                                                                // UTF-8 length can differ from the char count: "é"
                                                                // is one char but 2 bytes, and the buffer and size
                                                                // use the byte count.
                                                                var utf8 = System.Text.Encoding.UTF8.GetBytes(value);
                                                                var bstr = Marshal.AllocHGlobal(utf8.Length);
                                                                try
                                                                {
                                                                    Marshal.Copy(utf8, 0, bstr, utf8.Length);
                                                                    var size = (nuint)utf8.Length;
                                                                    return PyScriptLib.CreateObj(Context.CreateOrGet().Handle, CVPYSObjType.CVPYSOTY_String,
                                                                                                 bstr, size, out objHandle);
                                                                }
                                                                finally
                                                                {
                                                                    Marshal.FreeHGlobal(bstr);
                                                                }
                                                            });
            // A negative code from whichever builder ran becomes an exception, so objHandle is
            // only wrapped after success.
            if (result < 0)
            {
                SystemInfo.ThrowLastError();
            }

            return new PythonObject(objHandle);
        }

        /// <summary>
        /// Passes the handle by address: the pointer value is written into a pointer-sized buffer
        /// and that buffer, not the handle itself, goes to CreateCore.
        /// </summary>
        private static PythonObject CreateFromHandle(INativeHandle handle, CVPYSObjType type)
        {
            var nativeHandle = handle.Handle;
            var size = IntPtr.Size;

            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, matching the width
            // WriteIntPtr stores.
            var nativeBuf = Marshal.AllocHGlobal(IntPtr.Size);
            try
            {
                Marshal.WriteIntPtr(nativeBuf, nativeHandle);

                // The buffer is freed in finally right after CreateCore returns, so it only lives
                // for the duration of that call.
                return CreateCore(type, nativeBuf, (nuint)size);
            }
            finally
            {
                Marshal.FreeHGlobal(nativeBuf);
            }
        }

        /// <summary>
        /// Marshals a struct into a temporary buffer sized by Marshal.SizeOf(structType) and
        /// creates the object from those bytes; structType is passed separately because a promoted
        /// value may differ from T.
        /// </summary>
        private static PythonObject CreateFromStruct(object value, Type structType, CVPYSObjType type)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Primitives and reference types are rejected because they have no CVB struct layout
            // to marshal.
            if (!structType.IsValueType || structType.IsPrimitive)
            {
                throw new ArgumentException("structType must be a non-primitive value type.", "structType");
            }

            var size = Marshal.SizeOf(structType);

            var nativeBuf = Marshal.AllocHGlobal(size);
            try
            {
                // The false flag skips destroying old contents, since the buffer was just
                // allocated and holds nothing to release.
                Marshal.StructureToPtr(value, nativeBuf, false);
                return CreateCore(type, nativeBuf, (nuint)size);
            }
            finally
            {
                Marshal.FreeHGlobal(nativeBuf);
            }
        }

        /// <summary>
        /// Common creation step for every factory: the object is created in the context from
        /// Context.CreateOrGet, and the caller keeps ownership of buffer and frees it afterwards.
        /// </summary>
        private static PythonObject CreateCore(CVPYSObjType type, IntPtr buffer, nuint size)
        {
            IntPtr objHandle;
            if (PyScriptLib.CreateObj(Context.CreateOrGet().Handle, type, buffer, size, out objHandle) < 0)
            {
                SystemInfo.ThrowLastError();
            }

            // If the native call reported success but left a zero handle, the constructor throws
            // ArgumentNullException.
            return new PythonObject(objHandle);
        }
        
        /// <summary>
        /// Looks up the named attribute on this object and wraps the result as a new PythonObject,
        /// which the caller owns and should dispose.
        /// </summary>
        public PythonObject GetAttribute(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            IntPtr objHandle;
            if (PyScriptLib.ObjGetAttribute(Handle, name, out objHandle) < 0)
            {
                SystemInfo.ThrowLastError();
            }

            return new PythonObject(objHandle);
        }

        /// <summary>
        /// Calls a module function or class (<see cref="PythonObjectType.TYPE_Function"/>, <see cref="PythonObjectType.TYPE_Module"/>, <see cref="PythonObjectType.TYPE_Class"/>) without (input) arguments.
        /// The results are tuple wrapped by <see cref="PythonObject"/>.
        /// </summary>
        public PythonObject Run()
        {
            IntPtr objHandle;
            // A zero argument pointer marks the call as having no arguments.
            if (PyScriptLib.ObjRun(Handle, IntPtr.Zero, out objHandle) < 0)
            {
                SystemInfo.ThrowLastError();
            }

            return new PythonObject(objHandle);
        }

        /// <summary>
        /// Calls a module function or class (<see cref="PythonObjectType.TYPE_Function"/>, <see cref="PythonObjectType.TYPE_Module"/>, <see cref="PythonObjectType.TYPE_Class"/>) with <paramref name="args"/> (input) arguments.
        /// The <paramref name="args"/> is a tuple packed by <see cref="PythonObject"/>.
        /// The results are tuple wrapped by <see cref="PythonObject"/>.
        /// </summary>
        public PythonObject Run(PythonObject args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            IntPtr objHandle;
            // args must be a tuple object, typically built with MakeTuple or MakeVoidTuple plus
            // SetElement.
            if (PyScriptLib.ObjRun(Handle, args.Handle, out objHandle) < 0)
            {
                SystemInfo.ThrowLastError();
            }

            return new PythonObject(objHandle);
        }

        /// <summary>
        /// Gets the element within this <see cref="PythonObject"/> is a tuple (<see cref="PythonObjectType.TYPE_Tuple"/>) at <paramref name="index"/>.
        /// Otherwise a CVBException will be thrown.
        /// The returned element is still tuple typed if applicable and must be type queried with <see cref="GetElement"/> again (recursive).
        /// A <see cref="PythonObject"/> instance is returned referring to the element at the given index.
        /// </summary>
        public PythonObject GetElement(Int32 index)
        {
            IntPtr objHandle;
            // index is converted to an unsigned native size before the call; a failing native
            // lookup returns a negative code and throws.
            if (PyScriptLib.ObjElementGet(Handle, (nuint)index, out objHandle) < 0)
            {
                SystemInfo.ThrowLastError();
            }

            return new PythonObject(objHandle);
        }

        /// <summary>
        /// Sets the element within this <see cref="PythonObject"/> which is a tuple (<see cref="PythonObjectType.TYPE_Tuple"/>) at <paramref name="index"/>
        /// to the data type referred to by <paramref name="value"/>.
        /// Otherwise a CVBException will be thrown.
        /// </summary>
        public void SetElement(Int32 index, PythonObject value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Only value's handle is passed; value stays a separate PythonObject that the caller
            // still owns.
            if (PyScriptLib.ObjElementSet(Handle, (nuint)index, value.Handle) < 0)
            {
                SystemInfo.ThrowLastError();
            }
        }

        /// <summary>
        /// Converts this <see cref="PythonObject"/> to the given type <typeparamref name="T"/>.
        /// The converted type must support serialization &amp; deserialization between Python&lt;-&gt;C# and C&lt;-&gt;C# (using marshalling).
        /// </summary>
        public T As<T>()
        {
            // Dispatches on T in a fixed order: string, enum, native handle, primitive, struct;
            // anything else throws NotSupportedException.
            var typeT = typeof(T);

            // ───────────────────────────────────────────────────────────────
            // 1. String check
            // ───────────────────────────────────────────────────────────────
            if (typeT == typeof(string))
            {
                return (T)(object)ReadStringFromNative();
            }

            // ───────────────────────────────────────────────────────────────
            // 2. Enum check
            // ───────────────────────────────────────────────────────────────
            if (typeT.IsEnum)
            {
                // Enums are requested as Int64 or UInt64 according to their underlying type, the
                // same tags CreateEnumDynamic uses on the way in.
                var pyType = GetObjTypeForReadback(typeT);

                nuint size = UIntPtr.Zero;
                // The first call passes a null buffer so the native side only reports the needed
                // byte count in size.
                if (PyScriptLib.ObjToBuffer(Handle, ref pyType, IntPtr.Zero, ref size) < 0)
                    SystemInfo.ThrowLastError();

                // The second call fills a buffer of exactly the reported size; it is freed in
                // finally whether or not conversion succeeds.
                var buffer = Marshal.AllocHGlobal((int)size);
                try
                {
                    if (PyScriptLib.ObjToBuffer(Handle, ref pyType, buffer, ref size) < 0)
                        SystemInfo.ThrowLastError();

                    var underlying = Enum.GetUnderlyingType(typeT);
                    // Signed underlying types are read as a 64-bit long, unsigned ones as ulong,
                    // matching the 8-byte value written by CreateEnumDynamic.
                    object raw = (underlying == typeof(sbyte) || underlying == typeof(short) || underlying == typeof(int) || underlying == typeof(long))
                                     ? (object)Marshal.PtrToStructure<long>(buffer)
                                     : (object)Marshal.PtrToStructure<ulong>(buffer);

                    // Enum.ToObject narrows the 64-bit value to T's underlying type: an enum on
                    // byte reads ulong 200 and yields the member with value 200.
                    return (T)Enum.ToObject(typeT, raw);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            // ───────────────────────────────────────────────────────────────
            // 3. INativeHandle
            // ───────────────────────────────────────────────────────────────
            else if (typeof(INativeHandle).IsAssignableFrom(typeT))
            {
                // The tag comes from TypeMap via GetHandleType, so T must be a mapped handle type
                // or this throws.
                var typeId = GetObjTypeForReadback(typeT);

                nuint size = UIntPtr.Zero;
                if (PyScriptLib.ObjToBuffer(Handle, ref typeId, IntPtr.Zero, ref size) < 0)
                    SystemInfo.ThrowLastError();

                var buffer = Marshal.AllocHGlobal((int)size);
                try
                {
                    if (PyScriptLib.ObjToBuffer(Handle, ref typeId, buffer, ref size) < 0)
                        SystemInfo.ThrowLastError();

                    // The buffer holds a single pointer-sized native handle, the same layout
                    // CreateFromHandle writes.
                    IntPtr nativeHandle = Marshal.ReadIntPtr(buffer);
                    Type resolvedType = typeT;
                    // typeId was passed by ref to both ObjToBuffer calls, so this reverse lookup
                    // uses the value as the native side left it. Several managed types share one
                    // native type. An entry for T itself is preferred; otherwise the match is the
                    // first entry with that value in dictionary enumeration.
                    var match = TypeMap
                        .Where(kvp => kvp.Value == typeId)            // find the type that maps to this descriptor
                        .OrderBy(kvp => kvp.Key == typeT ? 0 : 1)
                        .FirstOrDefault();
                    // With no entry for the returned tag, resolvedType stays T; with T =
                    // WrappedImage and tag Image, both Image and WrappedImage match and
                    // WrappedImage wins.
                    if (!match.Equals(default(KeyValuePair<Type, CVPYSObjType>)))
                        resolvedType = match.Key;
                    // HandleFactory builds the managed wrapper for the resolved type, and the cast
                    // to T fails if the resolved type is not assignable to T.
                    return (T)HandleFactory.Create(resolvedType, nativeHandle);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            // ───────────────────────────────────────────────────────────────
            // 4. Primitive types
            // ───────────────────────────────────────────────────────────────
            else if (IsPrimitiveType(typeT))
            {
                if (typeT == typeof(float))
                {
                    // float is always requested as Float64 and narrowed afterwards, matching
                    // CreatePrimitiveDynamic, which widens float to double on write.
                    var pyType = CVPYSObjType.CVPYSOTY_Float64;
                    nuint size = UIntPtr.Zero;

                    if (PyScriptLib.ObjToBuffer(Handle, ref pyType, IntPtr.Zero, ref size) < 0)
                        SystemInfo.ThrowLastError();

                    var buffer = Marshal.AllocHGlobal((int)size);
                    try
                    {
                        if (PyScriptLib.ObjToBuffer(Handle, ref pyType, buffer, ref size) < 0)
                            SystemInfo.ThrowLastError();

                        // Narrowing from double can lose precision; 0.1 read back becomes the
                        // nearest float value.
                        return (T)(object)(float)Marshal.PtrToStructure<double>(buffer);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
                else
                {
                    // Generic primitive
                    CVPYSObjType pyType = GetObjTypeForReadback(typeT);
                    nuint size = UIntPtr.Zero;

                    // Same size-then-fill pattern as the other branches, with the tag from
                    // GetObjTypeForReadback.
                    if (PyScriptLib.ObjToBuffer(Handle, ref pyType, IntPtr.Zero, ref size) < 0)
                        SystemInfo.ThrowLastError();

                    var buffer = Marshal.AllocHGlobal((int)size);
                    try
                    {
                        if (PyScriptLib.ObjToBuffer(Handle, ref pyType, buffer, ref size) < 0)
                            SystemInfo.ThrowLastError();

                        // Bool is stored as one byte, as CreatePrimitiveDynamic writes it, and any
                        // nonzero byte reads as true.
                        if (typeT == typeof(bool))
                            return (T)(object)(Marshal.ReadByte(buffer) != 0);
                        // decimal travels as Float64, so it is read as a double and converted; a
                        // value beyond decimal's range throws OverflowException.
                        if (typeT == typeof(decimal))
                            return (T)(object)(decimal)Marshal.PtrToStructure<double>(buffer);
                        // All other primitives are read directly from the buffer with T's own
                        // layout.
                        return Marshal.PtrToStructure<T>(buffer);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }

            // ───────────────────────────────────────────────────────────────
            // 5. Struct / Custom type
            // ───────────────────────────────────────────────────────────────
            else if (typeT.IsValueType && !typeT.IsPrimitive)
            {
                // Use the storage layout if T is a view.
                Type storageType = StorageRegistry.ResolveStorageTypeForReadback(typeT);
                // The native tag is looked up for the storage type, not the view, so only the
                // storage type needs a TypeMap entry.
                CVPYSObjType pyType = GetStructType(storageType);

                nuint size = UIntPtr.Zero;
                // The size reported by the native side is used for the buffer, not Marshal.SizeOf
                // of either type.
                if (PyScriptLib.ObjToBuffer(Handle, ref pyType, IntPtr.Zero, ref size) < 0)
                    SystemInfo.ThrowLastError();

                var buffer = Marshal.AllocHGlobal((int)size);
                try
                {
                    if (PyScriptLib.ObjToBuffer(Handle, ref pyType, buffer, ref size) < 0)
                        SystemInfo.ThrowLastError();

                    // A view type is read as its storage struct first and then converted by the
                    // registry; when T is its own storage it is read directly.
                    if (storageType != typeT)
                    {
                        object storage = Marshal.PtrToStructure(buffer, storageType);
                        if (StorageRegistry.TryConvertForReadback(typeT, storage, out object viewVal))
                            return (T)viewVal;
                        throw new NotSupportedException(
                              "No readback converter from " + storageType.FullName +
                              " to " + typeT.FullName + ".");
                    }
                    return Marshal.PtrToStructure<T>(buffer);
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            // ───────────────────────────────────────────────────────────────
            // Unsupported
            // ───────────────────────────────────────────────────────────────
            else
            {
                // Reached for reference types that are neither string nor INativeHandle, for
                // example arrays or classes.
                throw new NotSupportedException("As<" + typeT.FullName + "> is not supported.");
            }
        }


        /// <summary>
        /// Converts one MakeTuple argument by its runtime type, mirroring Create&lt;T&gt; but also
        /// accepting null and PythonObject.
        /// </summary>
        private static PythonObject ToPythonObject(object arg)
        {
            if (arg == null)
                return CreateNone();

            // An existing PythonObject is placed into the tuple without conversion, so the
            // caller's instance and the tuple element share that native handle.
            if (arg is PythonObject pyObj)
                return pyObj;

            if (arg is string str)
                return CreateString(str);

            // As in Create<T>, the runtime type must be an exact TypeMap key.
            if (arg is INativeHandle nativeHandle)
            {
                var type = GetHandleType(nativeHandle.GetType());
                return CreateFromHandle(nativeHandle, type);
            }

            // Because the runtime type is used, boxed enums, primitives and structs passed as
            // object are handled here.
            var argType = arg.GetType();

            if (argType.IsEnum)
            {
                return CreateEnumDynamic(arg);
            }

            if (IsPrimitiveType(argType))
            {
                return CreatePrimitiveDynamic(arg);
            }

            if (argType.IsValueType && !argType.IsPrimitive)
            {
                if (StorageRegistry.TryPromoteForWrite(arg, out object promoted))
                    return CreateFromStruct(promoted, promoted.GetType(), GetStructType(promoted.GetType()));
                return CreateFromStruct(arg, argType, GetStructType(argType));
            }

            throw new NotSupportedException("Unsupported tuple argument type: " + argType.FullName);
        }

        /// <summary>
        /// Writes every enum as a 64-bit integer whose signedness follows the underlying type, so
        /// the payload is always 8 bytes.
        /// </summary>
        private static PythonObject CreateEnumDynamic(object value)
        {
            Type underlyingType = Enum.GetUnderlyingType(value.GetType());

            CVPYSObjType pyType;
            IntPtr buf;
            nuint size;

            // Signed underlying types widen through Convert.ToInt64; an enum on short with value
            // -3 becomes Int64 -3.
            if (underlyingType == typeof(sbyte) ||
                underlyingType == typeof(short) ||
                underlyingType == typeof(int) ||
                underlyingType == typeof(long))
            {
                pyType = CVPYSObjType.CVPYSOTY_Int64;
                buf = AllocAndCopy<long>(Convert.ToInt64(value), out size);
            }
            else if (underlyingType == typeof(byte) ||
                     underlyingType == typeof(ushort) ||
                     underlyingType == typeof(uint) ||
                     underlyingType == typeof(ulong))
            {
                // Unsigned underlying types widen through Convert.ToUInt64; an enum on byte with
                // value 200 becomes UInt64 200.
                pyType = CVPYSObjType.CVPYSOTY_UInt64;
                buf = AllocAndCopy<ulong>(Convert.ToUInt64(value), out size);
            }
            else
            {
                throw new NotSupportedException("Unsupported enum underlying type: " + underlyingType.FullName);
            }

            // AllocAndCopy leaves the buffer to the caller, so it is freed here after CreateCore,
            // also when creation throws.
            try
            {
                return CreateCore(pyType, buf, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// Maps each supported primitive to one of four native tags: Bool (1 byte), Float64, Int64
        /// or UInt64 (8 bytes each). char, IntPtr and UIntPtr pass IsPrimitiveType but match no
        /// case here and throw NotSupportedException.
        /// </summary>
        private static PythonObject CreatePrimitiveDynamic(object value)
        {
            CVPYSObjType pyType;
            IntPtr buf;
            nuint size;

            // The bool is written as a single byte, 1 for true and 0 for false, which As<bool>
            // reads back with ReadByte.
            if (value is bool boolVal)
            {
                pyType = CVPYSObjType.CVPYSOTY_Bool;
                buf = Marshal.AllocHGlobal(1);
                size = 1;
                Marshal.WriteByte(buf, boolVal ? (byte)1 : (byte)0);
            }
            else if (value is float floatVal)
            {
                pyType = CVPYSObjType.CVPYSOTY_Float64;
                // float widens to double, so 1.5f is sent as the 8-byte double 1.5.
                buf = AllocAndCopy(Convert.ToDouble(floatVal), out size);
            }
            else if (value is double doubleVal)
            {
                pyType = CVPYSObjType.CVPYSOTY_Float64;
                buf = AllocAndCopy(doubleVal, out size);
            }
            else if (value is decimal decimalVal)
            {
                pyType = CVPYSObjType.CVPYSOTY_Float64;
                // The explicit cast converts decimal to the nearest double, so digits beyond
                // double precision are not kept.
                buf = AllocAndCopy((double)decimalVal, out size);
            }
            else if (value is sbyte || value is short || value is int || value is long)
            {
                pyType = CVPYSObjType.CVPYSOTY_Int64;
                buf = AllocAndCopy(Convert.ToInt64(value), out size);
            }
            else if (value is byte || value is ushort || value is uint || value is ulong)
            {
                pyType = CVPYSObjType.CVPYSOTY_UInt64;
                buf = AllocAndCopy(Convert.ToUInt64(value), out size);
            }
            else
            {
                throw new NotSupportedException("Unsupported primitive type: " + value.GetType().FullName);
            }

            try
            {
                return CreateCore(pyType, buf, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// Reads the string through StringUtilities.UnmanagedStringCall with a WString reader and a
        /// UTF-8 reader; each returns 0 or a negative native code and stores its text in result.
        /// </summary>
        private string ReadStringFromNative()
        {
            // Written by whichever lambda runs; stays null if a reader fails, which the rc check
            // turns into an exception.
            string result = null;

            int rc = StringUtilities.UnmanagedStringCall(
                () =>
                {
                    // WString attempt
                    var type = CVPYSObjType.CVPYSOTY_WString;
                    nuint size = UIntPtr.Zero;

                    // A null buffer asks only for the byte count; a failure code is returned to
                    // UnmanagedStringCall instead of throwing inside the lambda.
                    int r = PyScriptLib.ObjToBuffer(Handle, ref type, IntPtr.Zero, ref size);
                    if (r < 0)
                        return r;

                    // checked throws OverflowException if the reported size does not fit an int.
                    int byteCount = checked((int)(uint)size);
                    // At least 2 bytes are allocated so a zero size still gives a valid buffer for
                    // the second call.
                    var buffer = Marshal.AllocHGlobal(byteCount == 0 ? 2 : byteCount);
                    try
                    {
                        r = PyScriptLib.ObjToBuffer(Handle, ref type, buffer, ref size);
                        if (r < 0)
                            return r;

                        // The size is read again because the second call may report a different
                        // byte count than the first.
                        byteCount = checked((int)(uint)size);

                        // Trim trailing WCHAR('\0')
                        if (byteCount >= 2)
                        {
                            // Reads the last two bytes to detect a UTF-16 terminator: "hi" plus
                            // terminator is 6 bytes, trimmed to 4.
                            byte b1 = Marshal.ReadByte(buffer, byteCount - 2);
                            byte b0 = Marshal.ReadByte(buffer, byteCount - 1);

                            if (b1 == 0 && b0 == 0)
                                byteCount -= 2;
                        }

                        if (byteCount <= 0)
                        {
                            result = string.Empty;
                            return 0;
                        }

                        // Integer division drops a stray odd byte; the 4 bytes from the example
                        // give 2 chars, "hi".
                        int wcharCount = byteCount / 2;
                        result = Marshal.PtrToStringUni(buffer, wcharCount);
                        return 0;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                },
                () =>
                {
                    // UTF-8 fallback
                    var type = CVPYSObjType.CVPYSOTY_String;
                    nuint size = UIntPtr.Zero;

                    int r = PyScriptLib.ObjToBuffer(Handle, ref type, IntPtr.Zero, ref size);
                    if (r < 0)
                        return r;

                    // The UTF-8 path sizes its buffer the same way, with checked guarding the int
                    // conversion.
                    int byteCount = checked((int)(uint)size);
                    // One byte is the minimum allocation so a zero-length string still has a
                    // buffer to pass.
                    var buffer = Marshal.AllocHGlobal(byteCount == 0 ? 1 : byteCount);
                    try
                    {
                        r = PyScriptLib.ObjToBuffer(Handle, ref type, buffer, ref size);
                        if (r < 0)
                            return r;

                        // Uses the byte count from the fill call, then removes at most one
                        // trailing zero byte before decoding.
                        byteCount = checked((int)(uint)size);

                        // Trim trailing NUL
                        if (byteCount > 0 && Marshal.ReadByte(buffer, byteCount - 1) == 0)
                            byteCount--;

                        if (byteCount <= 0)
                        {
                            result = string.Empty;
                            return 0;
                        }

                        var bytes = new byte[byteCount];
                        Marshal.Copy(buffer, bytes, 0, byteCount);
                        // Decodes the trimmed bytes as UTF-8: bytes C3 A9 give "é".
                        result = System.Text.Encoding.UTF8.GetString(bytes, 0, byteCount);
                        return 0;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                });

            if (rc < 0)
            {
                SystemInfo.ThrowLastError();
            }

            // Falls back to an empty string if neither reader assigned result.
            return result ?? string.Empty;
        }



        /// <summary>
        /// Picks the native tag that As&lt;T&gt; requests for T: bool as Bool, signed integers as
        /// Int64, unsigned integers as UInt64, float, double and decimal as Float64, with enums
        /// following their underlying type.
        /// </summary>
        private static CVPYSObjType GetObjTypeForReadback(Type type)
        {
            if (type == typeof(bool))
            {
                return CVPYSObjType.CVPYSOTY_Bool;
            }

            if (type == typeof(sbyte) || type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                return CVPYSObjType.CVPYSOTY_Int64;
            }

            if (type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong))
            {
                return CVPYSObjType.CVPYSOTY_UInt64;
            }

            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                return CVPYSObjType.CVPYSOTY_Float64;
            }

            if (type.IsEnum)
            {
                var underlying = Enum.GetUnderlyingType(type);
                if (underlying == typeof(sbyte) || underlying == typeof(short) || underlying == typeof(int) || underlying == typeof(long))
                {
                    return CVPYSObjType.CVPYSOTY_Int64;
                }
                if (underlying == typeof(byte) || underlying == typeof(ushort) || underlying == typeof(uint) || underlying == typeof(ulong))
                {
                    return CVPYSObjType.CVPYSOTY_UInt64;
                }
            }

            // Structs resolve through the storage registry first, so a view type uses the tag of
            // its storage struct.
            if (type.IsValueType && !type.IsPrimitive)
            {
                return GetStructType(StorageRegistry.ResolveStorageTypeForReadback(type));
            }

            // Handle types are checked last and must be exact TypeMap keys.
            if (typeof(INativeHandle).IsAssignableFrom(type))
            {
                return GetHandleType(type);
            }

            throw new NotSupportedException("Unsupported type for As<T>: " + type.FullName);
        }

        /// <summary>
        /// decimal is added because Type.IsPrimitive is false for it; char, IntPtr and UIntPtr are
        /// also included since IsPrimitive is true for them.
        /// </summary>
        private static bool IsPrimitiveType(Type t)
        {
            return t.IsPrimitive || t == typeof(decimal);
        }

        private static bool IsSignedInteger(Type t)
        {
            return t == typeof(sbyte) || t == typeof(short) || t == typeof(int) || t == typeof(long);
        }

        private static bool IsUnsignedInteger(Type t)
        {
            return t == typeof(byte) || t == typeof(ushort) || t == typeof(uint) || t == typeof(ulong);
        }

        /// <summary>
        /// Allocates unmanaged memory of Marshal.SizeOf&lt;T&gt; bytes, 8 for long, ulong or
        /// double, and copies value into it; the caller owns the buffer and must free it with
        /// FreeHGlobal.
        /// </summary>
        private static IntPtr AllocAndCopy<T>(T value, out nuint size) where T : struct
        {
            size = (nuint)Marshal.SizeOf<T>();
            var buf = Marshal.AllocHGlobal((int)size);
            Marshal.StructureToPtr(value, buf, false);
            return buf;
        }

        /// <summary>
        /// Exact-type lookup in TypeMap for handle types; base types and interfaces are not
        /// searched.
        /// </summary>
        static private CVPYSObjType GetHandleType(Type t)
        {
            CVPYSObjType result;
            if (TypeMap.TryGetValue(t, out result))
            {
                return result;
            }

            throw new NotSupportedException("Unsupported handle type: " + t.FullName);
        }

        /// <summary>
        /// Same lookup as GetHandleType over the same map, differing only in the exception message
        /// for unmapped structs.
        /// </summary>
        static private CVPYSObjType GetStructType(Type t)
        {
            CVPYSObjType result;
            if (TypeMap.TryGetValue(t, out result))
            {
                return result;
            }

            throw new NotSupportedException("Unsupported CVB struct type: " + t.FullName);
        }
    }
}
