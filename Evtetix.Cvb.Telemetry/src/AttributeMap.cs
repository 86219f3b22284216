/*
 * Collects typed name/value attributes in unmanaged memory and hands them to a telemetry backend
 * when the object is disposed. Derived classes add attributes through the protected Attribute
 * overloads. Each overload copies the name and value into HGlobal buffers and records an Attribute
 * struct that points at them. Dispose sends the whole batch in one AttributeMapStore call, then
 * calls the derived SendData, and only then frees the buffers, so the pointers stay valid through
 * both backend calls. When constructed disabled, no lists, backend or handle are set up, and every
 * member returns without acting.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Evtetix.Cvb.Telemetry
{
    public abstract class AttributeMap : INativeHandle
    {
        /// <summary>
        /// Pending attributes; their Name and Data pointers refer into the buffers held in
        /// _allocatedBuffers.
        /// </summary>
        private readonly List<Attribute> _attributes;
        /// <summary>
        /// Every buffer allocated for names and values, freed together during disposal.
        /// </summary>
        private readonly List<IntPtr> _allocatedBuffers;

        internal ITelemetryBackend _backend;

        #region INativeHandle / IDisposable

        private readonly Runtime.InteropServices.SafeCvbObjectHandle _handle;
        public event NativeHandleEventDelegate ObjectDisposing;
        public IntPtr Handle => _handle.NativeHandle;
        public bool IsDisposed => _handle.IsInvalid;
        public virtual void Dispose(bool disposing)
        {
            // A disabled instance returns here, so disposing a shared disabled instance does
            // nothing.
            if (!IsEnabled || IsDisposed)
            {
                return;
            }
            // Skips the store call when no attribute was added.
            if (_attributes.Count > 0)
            {
                _backend.AttributeMapStore(Handle, _attributes.ToArray(), (UIntPtr)_attributes.Count);
                _attributes.Clear();
            }
            SendData();
            foreach (IntPtr h in _allocatedBuffers)
            {
                Marshal.FreeHGlobal(h);
            }
            _allocatedBuffers.Clear();
            if (disposing)
            {
                _handle.Dispose();
            }
        }
        ~AttributeMap() => Dispose(false);
        public void Dispose()
        {
            try
            {
                ObjectDisposing?.Invoke(this);
            }
            catch { }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        protected abstract void SendData();

        protected bool IsEnabled { get; }


        /// <summary>
        /// A zero handle is rejected only when enabled; disabled instances are built with
        /// IntPtr.Zero and a null backend.
        /// </summary>
        internal AttributeMap(IntPtr handle, bool isEnabled, ITelemetryBackend backend)
        {
            IsEnabled = isEnabled;
            if (IsEnabled)
            {
                if (handle == IntPtr.Zero)
                {
                    throw new ArgumentException("handle");
                }

                _allocatedBuffers = new List<IntPtr>();
                _attributes = new List<Attribute>();

                _backend = backend;
                _handle = new Runtime.InteropServices.SafeCvbObjectHandle(handle);
            }
            else
            {
                // do nothing
            }
        }
        protected void Attribute(string name, string value)
        {
            if (IsEnabled)
            {
                IntPtr namePtr = CopyToUnmanagedUtf8(name);
                IntPtr valuePtr = CopyToUnmanagedUtf8(value);
                _allocatedBuffers.Add(namePtr);
                _allocatedBuffers.Add(valuePtr);
                _attributes.Add(new Attribute()
                {
                    Name = namePtr,
                    Type = AttributeType.String,
                    Data = valuePtr
                });
            }
        }
        protected void Attribute(string name, bool value)
        {
            if (IsEnabled)
            {
                // Bool is written as a single byte, 1 for true and 0 for false.
                AddAttribute(name, AttributeType.Bool, ptr => Marshal.WriteByte(ptr, value ? (byte)1 : (byte)0));
            }
        }
        protected void Attribute(string name, long value)
        {
            if (IsEnabled)
            {
                AddAttribute(name, AttributeType.Int64, ptr => Marshal.WriteInt64(ptr, value));

            }
        }
        protected void Attribute(string name, double value)
        {
            if (IsEnabled)
            {
                AddAttribute(name, AttributeType.Double, ptr =>
                {
                    // Writes the eight bytes of the double in the machine's byte order.
                    byte[] bytes = BitConverter.GetBytes(value);
                    Marshal.Copy(bytes, 0, ptr, bytes.Length);
                });
            }
        }
        private static IntPtr CopyToUnmanagedUtf8(string str)
        {
            // A null string yields a zero pointer, which is still recorded as the attribute's name
            // or value.
            if (str == null)
            {
                return IntPtr.Zero;
            }

            // Appending the terminator gives a null-terminated UTF-8 buffer: "ab" becomes 3 bytes,
            // and "é", a two-byte character, also becomes 3 bytes.
            byte[] utf8Bytes = Encoding.UTF8.GetBytes(str + '\0');
            int size = utf8Bytes.Length;

            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.Copy(utf8Bytes, 0, ptr, utf8Bytes.Length);
            return ptr;
        }
        private void AddAttribute(string name, AttributeType type, Action<IntPtr> writeValue)
        {
            IntPtr namePtr = CopyToUnmanagedUtf8(name);
            // The buffer size comes from the type, for example 8 bytes for Int64; strings never
            // reach this method.
            IntPtr valuePtr = Marshal.AllocHGlobal(GetSizeForAttributeType(type));
            writeValue.Invoke(valuePtr);
            _allocatedBuffers.Add(namePtr);
            _allocatedBuffers.Add(valuePtr);
            _attributes.Add(new Attribute() { Name = namePtr, Type = type, Data = valuePtr });
        }
        private static int GetSizeForAttributeType(AttributeType type)
        {
            switch(type)
            {
                case AttributeType.Bool:
                    return 1;
                case AttributeType.Int64:
                    return sizeof(long);
                case AttributeType.Double:
                    return sizeof(double);
                default:
                    // String and Undefined have no fixed size and throw.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
