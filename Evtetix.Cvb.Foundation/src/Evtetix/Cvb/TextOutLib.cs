/*
 * Declares the native TextOut functions that create font files and draw text, the current date and
 * time, or a tick count into an image. Each function has an ANSI form and one or more W forms. The
 * ANSI-charset imports set ThrowOnUnmappableChar, so a string containing characters the system
 * code page cannot represent throws instead of being passed with substitutes.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    [SuppressUnmanagedCodeSecurity]
    internal static class TextOutLib
    {
        public const string TEXTOUTLIB = "TextOut";

        [DllImport(TEXTOUTLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int CreateFontFile(string fontFileName, string fontName, int fontHeight, int style, bool blackOnWhite);

        [DllImport(TEXTOUTLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int CreateFontFileW(string fontFileName, string fontName, int fontHeight, int style, bool blackOnWhite);

        /// <summary>
        /// CharSet.Unicode marshals both strings as UTF-16 (LPWStr), whereas CreateFontFileW above
        /// is declared with the ANSI charset.
        /// </summary>
        [DllImport(TEXTOUTLIB, CharSet = CharSet.Unicode)]
        public static extern int CreateFontFile2W(string fontFileName, string fontName, int fontHeight, int style, bool blackOnWhite);

        /// <summary>
        /// The explicit LPStr on both strings matches CharSet.Ansi. The text is placed at xPos,
        /// yPos in the chosen plane.
        /// </summary>
        [DllImport(TEXTOUTLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int TextInImage([In] IntPtr img, int plane, [MarshalAs(UnmanagedType.LPStr)] string text, [MarshalAs(UnmanagedType.LPStr)] string fontFileName, int xPos, int yPos);

        [DllImport(TEXTOUTLIB, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        public static extern int TextInImageW([In] IntPtr img, int plane, string text, string fontFileName, int xPos, int yPos);

        [DllImport(TEXTOUTLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int DateTimeInImage(IntPtr img, [MarshalAs(UnmanagedType.LPStr)] string fontFileName);

        /// <summary>
        /// The font file name is marshalled explicitly as LPWStr, the same result CharSet.Unicode
        /// gives.
        /// </summary>
        [DllImport(TEXTOUTLIB, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        public static extern int DateTimeInImageW([In] IntPtr img, [MarshalAs(UnmanagedType.LPWStr)] string fontFileName);

        [DllImport(TEXTOUTLIB, CharSet = CharSet.Ansi, ThrowOnUnmappableChar = true)]
        public static extern int TickCountInImage(IntPtr img, [MarshalAs(UnmanagedType.LPStr)] string fontFileName);

        /// <summary>
        /// The Unicode charset passes fontFileName as UTF-16 without an explicit MarshalAs.
        /// </summary>
        [DllImport(TEXTOUTLIB, CharSet = CharSet.Unicode, ThrowOnUnmappableChar = true)]
        public static extern int TickCountInImageW(IntPtr img, string fontFileName);
    }
}
