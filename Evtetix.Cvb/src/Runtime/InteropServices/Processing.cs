using System;

using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Runtime.InteropServices
{
    /// <summary>
    /// This class is a helper class for processing-functions (functions which invoke
    /// the 'ThrowOnErrorDelegate' to indicate errors).
    /// </summary>
    public static class Processing
    {
        /////////////////////////////////////////////////////////////////////////////
        #region Public - StandardProcessing

        /// <summary>
        /// A generic 1 out argument delegate.
        /// </summary>
        /// <typeparam name="TOut">Type of the out argument.</typeparam>
        /// <param name="valOut">The value of the delegate (out argument).</param>
        /// <returns>
        /// A result code which indicates success (values >= 0) or failure
        /// (values smaller than zero).
        /// </returns>
        public delegate int StandardProcessingFunction1<TOut>(out TOut valOut);

        /// <summary>
        /// A generic 2 out arguments delegate.
        /// </summary>
        /// <typeparam name="TOut">Type of the out argument.</typeparam>
        /// <param name="valOut1">The value of the first out argument.</param>
        /// <param name="valOut2">The value of the second out argument.</param>
        /// <returns>
        /// A result code which indicates success (values >= 0) or failure
        /// (values smaller than zero).
        /// </returns>
        public delegate int StandardProcessingFunction2<TOut>(out TOut valOut1, out TOut valOut2);

        /// <summary>
        /// Executes the target method of the delegate <paramref name="fn"/>
        /// </summary>
        private static TOut GenericInvocation<TOut>(StandardProcessingFunction1<TOut> fn)
        {
            // Result codes of zero and above count as success. Only negative codes throw, and the
            // out value is then discarded.
            TOut val = default(TOut);
            var cvbRetCode = fn(out val);
            if (cvbRetCode < 0)
            {
                throw CvbException.FromCvbResult(cvbRetCode);
            }

            return val;
        }

        /// <summary>
        /// Executes the target method of the delegate <paramref name="fn"/>
        /// </summary>
        private static void GenericInvocation<TOut>(StandardProcessingFunction2<TOut> fn, out TOut val1, out TOut val2)
        {
            // The out values are assigned by fn in any case, but a negative code throws before the
            // caller can use them.
            var cvbRetCode = fn(out val1, out val2);
            if (cvbRetCode < 0)
            {
                throw CvbException.FromCvbResult(cvbRetCode);
            }
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Private - General Methods

        /// <summary>
        /// A generic delegate with nothing to be passed.
        /// </summary>
        /// <returns>
        /// A result code which indicates success (values >= 0) or failure
        /// (values smaller than zero).
        /// </returns>
        public delegate int StandardProcessingFunctionVoid();

        /// <summary>
        /// A generic delegate which translates an return code to another.
        /// </summary>
        /// <param name="val">The value to interpret.</param>
        /// <returns>The translated result code.</returns>
        public delegate int ReturnCodeTranslation(int val);

        /// <summary>
        /// Executes the target method of the delegate <paramref name="fn"/> (void return type).
        /// </summary>
        /// <param name="fn">The function to call.</param>
        /// <param name="translator">Translates the return code to something meaningful.</param>
        private static void GenericInvocation(StandardProcessingFunctionVoid fn, ReturnCodeTranslation translator)
        {
            // The translator only ever sees failing, negative codes; a successful result never
            // reaches it.
            var res = fn();
            if (res < 0)
            {
                throw CvbException.FromCvbResult(translator(res));
            }
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Public - StandardProcessing "Image version"

        /// <summary>
        /// The image delegate invokes a generic image calling function.
        /// </summary>
        /// <param name="imgOut">Resulting image result.</param>
        /// <returns>
        /// A result code which indicates success (values >= 0) or failure
        /// (values smaller than zero).
        /// </returns>
        public delegate int StandardProcessingFunctionImg(out IntPtr imgOut);

        /// <summary>
        /// The image delegate invokes a generic image boolean calling function.
        /// </summary>
        /// <param name="imgOut">Resulting image result.</param>
        /// <returns>
        /// A boolean result code: True indicates the returned image is only a
        /// cheap reference copy (in order to save memory), so usually this means
        /// that you can modify the image further on. A False value indicates
        /// the returned image is based on another image and usually you cannot
        /// modify these images since you are going to modify pixel data which are
        /// part of another actual image.
        /// </returns>
        public delegate bool BoolProcessingFunctionImg(out IntPtr imgOut);

        /// <summary>
        /// Executes the target method of the delegate <paramref name="fn"/>
        /// </summary>
        /// <param name="fn">the function to call</param>
        /// <param name="returnCodeTranslator">translates the return code to something meaningful</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        private static Image GenericInvocation(StandardProcessingFunctionImg fn, ReturnCodeTranslation returnCodeTranslator)
        {
            IntPtr imgHandle = IntPtr.Zero;
            var cvbRetCode = fn(out imgHandle);

            // error occurred
            if ((imgHandle == IntPtr.Zero) || (cvbRetCode < 0))
            {
                // A zero handle counts as failure even when the result code is not negative.
                throw CvbException.FromCvbResult(returnCodeTranslator(cvbRetCode));
            }

            // With ShareObject.No the Image takes over the reference fn produced instead of adding
            // one, so that reference must not be released separately.
            return Image.FromHandle(imgHandle, ShareObject.No);
        }

        /// <summary>
        /// Executes the target method of the delegate <paramref name="fn"/>
        /// </summary>
        /// <param name="fn">the function to call</param>
        /// <returns>
        /// The resulting image (base or cheap 'copy-constructed' image if FALSE is returned).
        /// </returns>
        private static Image GenericInvocation(BoolProcessingFunctionImg fn)
        {
            IntPtr imgHandle = IntPtr.Zero;
            // The bool result is not used to choose ownership; every non-zero handle is wrapped
            // the same way.
            var baseImg = fn(out imgHandle);

            if (imgHandle == IntPtr.Zero)
            {
                // The bool delegate gives no result code, so the error comes from the last error
                // recorded by SystemInfo instead.
                SystemInfo.ThrowLastError(true);
            }

            // we are extra sure that we actually copy the handle.
            // baseImg returns wether the image is a reference copy
            // or a clone (deep copy) of the original (true if it is a reference)
            return Image.FromHandle(imgHandle, ShareObject.No);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate with one result image. Throws an exception on errors.
        /// </summary>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        public static Image StandardProcessingImg(StandardProcessingFunctionImg fn)
        {
            // The identity translator passes the native code through unchanged.
            return GenericInvocation(fn, (int x) => x);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate with one result image. Throws an exception on errors.
        /// </summary>
        /// <param name="img">The target img.</param>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        public static Image BoolProcessingImg(Image img, BoolProcessingFunctionImg fn)
        {
            // img is only validated here; fn is called without it and must reach it on its own,
            // for example through a closure.
            if (img == null)
            {
                throw new ArgumentNullException("img");
            }

            if (img.IsDisposed)
            {
                throw new ObjectDisposedException(img.GetType().Name);
            }

            return GenericInvocation(fn);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate with one result image. Throws an exception on errors.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        public static Image StandardProcessingImg(INativeHandle obj, StandardProcessingFunctionImg fn)
        {
            // This is the same as the three-argument overload with an identity translator.
            return StandardProcessingImg(obj, fn, (int x) => x);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate with the target object and one result image. Throws an exception on errors.
        /// </summary>
        /// <param name="obj">The target object</param>
        /// <param name="fn">The target function.</param>
        /// <param name="returnCodeTranslator">Translates the return code to something meaningful.</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        public static Image StandardProcessingImg(INativeHandle obj, StandardProcessingFunctionImg fn, ReturnCodeTranslation returnCodeTranslator)
        {
            // Both checks run before fn, so native code is never called for a null or disposed
            // object.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (obj.IsDisposed)
            {
                throw new ObjectDisposedException(obj.GetType().Name);
            }

            return GenericInvocation(fn, returnCodeTranslator);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate with two target object and one result image. Throws an exception on errors.
        /// </summary>
        /// <param name="obj1">The first target object.</param>
        /// <param name="obj2">The second target object.</param>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The created image. Throws a CvbException on failure.
        /// </returns>
        public static Image StandardProcessingImg(INativeHandle obj1, INativeHandle obj2, StandardProcessingFunctionImg fn)
        {
            // Both null checks come before the disposed check, so a null obj2 reports
            // ArgumentNullException even when obj1 is disposed.
            if (obj1 == null)
            {
                throw new ArgumentNullException("obj1");
            }

            if (obj2 == null)
            {
                throw new ArgumentNullException("obj2");
            }

            // One disposed check covers both objects.
            if (obj1.IsDisposed || obj2.IsDisposed)
            {
                throw new ObjectDisposedException(obj1.GetType().Name);
            }

            return GenericInvocation(fn, (int x) => x);
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Public - StandardProcessing "value return version"

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate retuning some value. Throws an exception on errors.
        /// </summary>
        /// <typeparam name="TOut">Return type.</typeparam>
        /// <param name="obj">The target object.</param>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The retrieved Value. Throws a CvbException on failure.
        /// </returns>
        public static TOut StandardProcessing<TOut>(INativeHandle obj, StandardProcessingFunction1<TOut> fn)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (obj.IsDisposed)
            {
                throw new ObjectDisposedException(obj.GetType().Name);
            }

            return GenericInvocation(fn);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate retuning some value. Throws an exception on errors.
        /// </summary>
        /// <typeparam name="TOut">Return type.</typeparam>
        /// <param name="obj1">The first target object.</param>
        /// <param name="obj2">The second target object.</param>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The retrieved Value. Throws a CvbException on failure.
        /// </returns>
        public static TOut StandardProcessing<TOut>(INativeHandle obj1, INativeHandle obj2, StandardProcessingFunction1<TOut> fn)
        {
            // Only obj2 is checked here. obj1 is checked by the overload this call delegates to,
            // so an obj2 error surfaces before any obj1 error.
            if (obj2 == null)
            {
                throw new ArgumentNullException("obj2");
            }

            if (obj2.IsDisposed)
            {
                throw new ObjectDisposedException(obj2.GetType().Name);
            }

            return StandardProcessing(obj1, fn);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate retuning some value. Throws an exception on errors.
        /// </summary>
        /// <typeparam name="TOut">Return type.</typeparam>
        /// <param name="fn">The target function.</param>
        /// <returns>
        /// The retrieved Value. Throws a CvbException on failure.
        /// </returns>
        public static TOut StandardProcessing<TOut>(StandardProcessingFunction1<TOut> fn)
        {
            // No object is checked in this overload; fn alone decides which native objects it
            // touches.
            return GenericInvocation(fn);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate retuning two values. Throws an exception on errors.
        /// </summary>
        /// <typeparam name="TOut">Return type.</typeparam>
        /// <param name="fn">The target function.</param>
        /// <param name="val1">Output.</param>
        /// <param name="val2">Output.</param>
        public static void StandardProcessing<TOut>(StandardProcessingFunction2<TOut> fn, out TOut val1, out TOut val2)
        {
            // Failure is signalled only by a negative code, and then neither out value reaches the
            // caller.
            GenericInvocation(fn, out val1, out val2);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate. Throws an exception on errors.
        /// </summary>
        /// <param name="fn">The target function.</param>
        /// <param name="translator">Translates the return code to something meaningful.</param>
        public static void StandardProcessing(StandardProcessingFunctionVoid fn, ReturnCodeTranslation translator)
        {
            GenericInvocation(fn, translator);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate. Throws an exception on errors.
        /// </summary>
        /// <param name="fn">The target function.</param>
        public static void StandardProcessing(StandardProcessingFunctionVoid fn)
        {
            // The identity translator keeps the native code as it is.
            StandardProcessing(fn, new ReturnCodeTranslation((int x) => x));
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate. Throws an exception on errors.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <param name="fn">The target function.</param>
        public static void StandardProcessing(INativeHandle obj, StandardProcessingFunctionVoid fn)
        {
            // The identity translator keeps the native code as it is; the checks on obj happen in
            // the overload called here.
            StandardProcessing(obj, fn, new ReturnCodeTranslation((int x) => x));
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate. Throws an exception on errors.
        /// </summary>
        /// <param name="obj">The target object.</param>
        /// <param name="fn">The target function.</param>
        /// <param name="translator">Translates the return code to something meaningful.</param>
        public static void StandardProcessing(INativeHandle obj, StandardProcessingFunctionVoid fn, ReturnCodeTranslation translator)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            if (obj.IsDisposed)
            {
                throw new ObjectDisposedException(obj.GetType().Name);
            }

            // After the checks, the call goes through the overload without an object, so failures
            // are reported the same way.
            StandardProcessing(fn, translator);
        }

        /// <summary>
        /// A helper function to work with processing functions which invokes a delegate. Throws an exception on errors.
        /// </summary>
        /// <param name="obj1">The first target object.</param>
        /// <param name="obj2">The second target object.</param>
        /// <param name="fn">The target function.</param>
        /// <param name="translator">Translates the return code to something meaningful.</param>
        public static void StandardProcessing(INativeHandle obj1, INativeHandle obj2, StandardProcessingFunctionVoid fn, ReturnCodeTranslation translator)
        {
            // As with the value-returning overload, obj2 is checked here and obj1 in the delegated
            // call, so obj2 is checked first.
            if (obj2 == null)
            {
                throw new ArgumentNullException("obj2");
            }

            if (obj2.IsDisposed)
            {
                throw new ObjectDisposedException(obj2.GetType().Name);
            }

            StandardProcessing(obj1, fn, translator);
        }

        #endregion
    }
}
