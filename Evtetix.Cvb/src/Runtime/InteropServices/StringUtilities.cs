using System;
using System.Text;

using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// Provides additional string functions to correctly read Unicode and ANSI
    /// depending on the platform.
    /// </summary>
    public static class StringUtilities
    {

        /////////////////////////////////////////////////////////////////////////////
        #region Helper Delegates

        /// <summary>
        /// A helper delegate for querying a string.
        /// </summary>
        /// <typeparam name="TRes">Result type, for example <see cref="int"/>.</typeparam>
        /// <typeparam name="TSize">Size type, in most cases <see cref="IntPtr"/>.</typeparam>
        /// <param name="s">The result stringbuilder.</param>
        /// <param name="size">The size of the string's content of the string.</param>
        /// <returns>The result.</returns>
        public delegate TRes StringQuery<TRes, TSize>(StringBuilder s, ref TSize size);


        /// <summary>
        /// A helper delegate for querying multiple strings.
        /// </summary>
        /// <typeparam name="TRes">Result type, for example <see cref="int"/>.</typeparam>
        /// <typeparam name="TSize">Size type, in most cases <see cref="IntPtr"/>.</typeparam>
        /// <param name="s1">The first stringbuilder.</param>
        /// <param name="size1">The first stringbuilder size.</param>
        /// <param name="s2">The second stringbuilder.</param>
        /// <param name="size2">The second stringbuilder size.</param>
        public delegate TRes StringsQuery<TRes, TSize>(StringBuilder s1, ref TSize size1, StringBuilder s2, ref TSize size2);

        /// <summary>
        /// A generic check that decides wether 'value' indicates a success or a failure.
        /// </summary>
        /// <typeparam name="TRes">The type of value.</typeparam>
        /// <param name="value">The value to check.</param>
        /// <returns><b>true</b> if the check succeeds, <b>false</b> otherwise.</returns>
        public delegate bool Succeeded<TRes>(TRes value);

        /// <summary>
        /// A generic callback that is invoked whenever 'value' indicates a failure.
        /// </summary>
        /// <typeparam name="TRes">the type of value.</typeparam>
        /// <param name="value">the value to hand over.</param>
        public delegate void OnFailure<TRes>(TRes value);

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region static methods


        /// <summary>
        /// A helper that invokes one of the two functions (depending on the current OS) to
        /// retrieve a string from unmanaged code. This function uses <see cref="StringBuilder"/> instances to do this.
        /// </summary>
        /// <typeparam name="TRes">Return or result type.</typeparam>
        /// <typeparam name="TSize">Size type.</typeparam>
        /// <param name="queries">The query functions (Windows, Linux).</param>
        /// <param name="succeeded">A function to decide wether the return value indicates success.</param>
        /// <param name="onFailure">A function to call whenever an error occurs.</param>
        /// <returns>The retrieved string or null.</returns>
        public static string GetUnmanagedString<TRes, TSize>(
              StringQuery<TRes, TSize>[] queries
            , Succeeded<TRes> succeeded
            , OnFailure<TRes> onFailure = null)
        {
            StringQuery<TRes, TSize> query;
            // queries[0] is for Windows and queries[1] for Linux. Any other OS throws
            // InvalidOperationException before any native call.
            if (OperatingSystem.IsWindows()) { query = queries[0]; }
            else if (OperatingSystem.IsLinux()) { query = queries[1]; }
            else { throw new InvalidOperationException("incompatible operating system encountered"); }

            // take the passed pointer size type to query the size needed for the StringBuilder
            TSize size = default(TSize);

            // In the first pass the builder is null, so only size is filled in, with the length
            // the string needs.
            TRes res = query(null, ref size);
            if (!succeeded(res))
            {
                // onFailure may be null. In either case the method then returns null, unless the
                // callback itself throws.
                if (onFailure != null) { onFailure(res); }
                return null;
            }

            // size is converted through its text form so that any TSize works; an IntPtr of 42
            // becomes "42" and then 42. A size above Int32.MaxValue makes Convert.ToInt32 throw
            // OverflowException.
            var str = new StringBuilder(Convert.ToInt32(size.ToString()));
            // The second pass uses a builder with that capacity. size is passed again and may be
            // updated by the query.
            res = query(str, ref size);
            if (!succeeded(res))
            {
                if (onFailure != null) { onFailure(res); }
                return null;
            }

            return str.ToString();
        }


        /// <summary>
        /// A helper that invokes one of the two functions (depending on the current OS) to
        /// retrieve a string from unmanaged code. This function uses <see cref="StringBuilder"/> instances to do this.
        /// </summary>
        /// <typeparam name="TRes">Return or result type.</typeparam>
        /// <typeparam name="TSize">Size type.</typeparam>
        /// <param name="queries">The query functions (Windows, Linux).</param>
        /// <param name="succeeded">A function to decide wether the return value indicates success.</param>
        /// <param name="onFailure">A function to call whenever an error occurs.</param>
        /// <returns>A string array with the two retrieved strings.</returns>
        public static string[] GetUnmanagedStrings<TRes, TSize>(
              StringsQuery<TRes, TSize>[] queries
            , Succeeded<TRes> succeeded
            , OnFailure<TRes> onFailure = null)
        {
            StringsQuery<TRes, TSize> query;
            if (OperatingSystem.IsWindows()) { query = queries[0]; }
            else if (OperatingSystem.IsLinux()) { query = queries[1]; }
            else { throw new InvalidOperationException("incompatible operating system encountered"); }

            // take the passed pointer size type to query the size needed for the StringBuilder
            TSize size1 = default(TSize);
            TSize size2 = default(TSize);

            // One call sizes both strings and a second one fills both. A failure in either pass
            // returns null for both strings together.
            TRes res = query(null, ref size1, null, ref size2);
            if (!succeeded(res))
            {
                if (onFailure != null) { onFailure(res); }
                return null;
            }

            // Each size goes through the same text conversion as in the single-string version,
            // with the same overflow limit.
            var str1 = new StringBuilder(Convert.ToInt32(size1.ToString()));
            var str2 = new StringBuilder(Convert.ToInt32(size2.ToString()));

            res = query(str1, ref size1, str2, ref size2);
            if (!succeeded(res))
            {
                if (onFailure != null) { onFailure(res); }
                return null;
            }

            // The first element comes from the first builder and the second from the second,
            // matching the order of the query's parameters.
            return new string[] { str1.ToString(), str2.ToString() };
        }



        /// <summary>
        /// A helper that invokes one of the two functions (depending on the current OS) to
        /// retrieve a string from unmanaged code. This function requires a fixed length
        /// for the retrieved string. You may ONLY use this function if the string length is clearly not greater 
        /// than a fixed value.
        /// </summary>
        /// <typeparam name="TRes">Return or result type.</typeparam>
        /// <param name="queries">The query functions (Windows, Linux).</param>
        /// <param name="capacity">The length of the retrieved string.</param>
        /// <param name="succeeded">a function to decide wether the return value indicates success.</param>
        /// <returns>The retrieved string or null.</returns>
        public static string GetUnmanagedString<TRes>(
            StringQueryFixedLength<TRes>[] queries
          , int capacity
          , Succeeded<TRes> succeeded)
        {
            // check compatibility
            StringQueryFixedLength<TRes> query;
            // The index rule is the same: 0 for Windows and 1 for Linux. Other systems throw
            // before anything is allocated.
            if (OperatingSystem.IsWindows()) { query = queries[0]; }
            else if (OperatingSystem.IsLinux()) { query = queries[1]; }
            else { throw new InvalidOperationException("incompatible operating system encountered"); }

            var str = new StringBuilder(capacity);
            // The builder's actual Capacity is passed, not the requested value, so the native side
            // gets the size that was really allocated.
            var res = query(str, str.Capacity);

            // Failure gives null, and this overload has no failure callback.
            return succeeded(res) ? str.ToString() : null;
        }



        /// <summary>
        /// A helper delegate for querying a string.
        /// </summary>
        /// <param name="s">The result stringbuilder.</param>
        /// <param name="size">The capacity of the string.</param>
        /// <returns>result</returns>
        public delegate TRes StringQueryFixedLength<TRes>(StringBuilder s, int size);

        /// <summary>
        /// A helper that invokes one of the two functions (depending on the current OS) to
        /// retrieve a string from unmanaged code.
        /// </summary>
        /// <typeparam name="TRes">Return or result type.</typeparam>
        /// <param name="functions">The native functions to call (supported OS dependent).</param>
        /// <returns>The result.</returns>
        public static TRes UnmanagedStringCall<TRes>(
            params Func<TRes>[] functions)
        {
            // The index rule is the same: 0 for Windows and 1 for Linux. The result of the chosen
            // call is returned without any check.
            if (OperatingSystem.IsWindows()) return functions[0]();
            if (OperatingSystem.IsLinux()) return functions[1]();
            throw new InvalidOperationException("incompatible operating system encountered");
        }

        /// <summary>
        /// A helper that invokes one of the two functions (depending on the current OS) to
        /// retrieve a string from unmanaged code.
        /// </summary>
        /// <param name="functions">The native functions to call (supported OS dependent).</param>
        public static void UnmanagedStringCall(
            params Action[] functions)
        {
            // This is the void form, with the same index rule; other systems throw
            // InvalidOperationException.
            if (OperatingSystem.IsWindows()) { functions[0](); return; }
            if (OperatingSystem.IsLinux()) { functions[1](); return; }
            throw new InvalidOperationException("incompatible operating system encountered");
        }

        #endregion
    }
}
