namespace Cvb
{
    public static partial class Core
    {
        /// <summary>
        /// Error numbers the classic wrappers hand to Error.CVC_ERROR when they reject an argument
        /// before calling native code.
        /// </summary>
        public static class CvbError
        {
            /// <summary>
            /// A required array or pointer argument is null.
            /// </summary>
            public const int InvalidPointer = (int)Error.CVC_ERROR_CODES.CVC_E_PARAMETER;

            /// <summary>
            /// An array argument has the wrong rank or length.
            /// </summary>
            public const int IndexOutOfRange = (int)Error.CVC_ERROR_CODES.CVC_E_INVALIDINDEX;
        }
    }
}
