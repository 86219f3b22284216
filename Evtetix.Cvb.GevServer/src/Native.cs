/*
 * Helpers shared by the wrapper classes for native calls and address conversion. Call passes an
 * object's native handle to a function and turns a negative return code into a CvbException.
 * ToIPAddress and ToInt32 convert IPv4 addresses to and from a packed Int32.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Evtetix.Cvb.GevServer
{
    internal static class Native
    {

        #region --- Types ---

        public delegate Int32 NativeOutFunc<TOut>(IntPtr handle, out TOut value);

        #endregion --- Types ---

        #region --- Functions ---

        /// <summary>
        /// Disposal is checked before the handle is read, and the out value is returned only when
        /// the native code is zero or positive.
        /// </summary>
        public static TOut Call<TOut>(INativeHandle obj, NativeOutFunc<TOut> fn)
        {
            if (obj.IsDisposed)
                throw new ObjectDisposedException(obj.GetType().Name);

            TOut result;
            Int32 cap = fn(obj.Handle, out result);
            if (cap < 0)
                throw CvbException.FromCvbResult(cap, GevServerLib.GetLastErrorMessage());
            return result;
        }

        public static void Call(INativeHandle obj, Func<IntPtr, Int32> fn)
        {
            if (obj.IsDisposed)
                throw new ObjectDisposedException(obj.GetType().Name);

            Int32 cap = fn(obj.Handle);
            if (cap < 0)
                throw CvbException.FromCvbResult(cap, GevServerLib.GetLastErrorMessage());
        }

        public static IPAddress ToIPAddress(this Int32 ip)
        {
            byte[] ipBytes = BitConverter.GetBytes(ip);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(ipBytes);
            return new IPAddress(ipBytes);
        }

        public static Int32 ToInt32(this IPAddress address)
        {
            if (address == null)
                throw new ArgumentNullException("address");
            if (address.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("IP address must be an IPv4 address", "address");

            byte[] ipBytes = address.GetAddressBytes();
            if (BitConverter.IsLittleEndian)
                Array.Reverse(ipBytes);
            return BitConverter.ToInt32(ipBytes, 0);
        }

        #endregion --- Functions ---

    }
}
