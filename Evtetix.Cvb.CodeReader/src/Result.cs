/*
 * Holds one decoded code as an immutable value: its text, center point, four corner points,
 * symbology, decode status and optional Result2D. Decoder.MakeResults calls FromHandle once per
 * index while the native result handle is still open, and FromHandle reads every field out of that
 * handle before returning.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.CodeReader
{
    public readonly struct Result
    {
        private enum DecoderResultProperty
        {
            SymbolType = 0,
            SymbolTypeEx = 1,
            Status = 2
        }

        public string Data { get; }

        public Point2D Center { get;}
    
        public Point2D[] Corners { get; }
        
        public SymbologyType SymbolType { get; }
        
        public DecodeStatus DecodeStatus { get; }

        public Result2D? Result2D { get; }

        #region Constructor
        internal static unsafe Result FromHandle(IntPtr handle, int index)
        {
            string data = GetData(handle, index);
            CodeReaderLib.GetDecoderResultCenter(handle, index, out Point2D center);

            Point2D[] corners = new Point2D[4];
            // Pinning the four-element array lets the native call write the corner points straight
            // into it; the length of four also satisfies the constructor's check.
            fixed (Point2D* cornersPtr = corners)
            {
                if (CodeReaderLib.GetDecoderResultCorners(handle, index, new IntPtr(cornersPtr)) < 0)
                    SystemInfo.ThrowLastError(true);
            }

            if(CodeReaderLib.GetDecoderResultInt(handle, index, (int)DecoderResultProperty.SymbolType, out int codeType) < 0)
                SystemInfo.ThrowLastError(true);
            if (CodeReaderLib.GetDecoderResultInt(handle, index, (int)DecoderResultProperty.SymbolTypeEx, out int codeEx) < 0)
                SystemInfo.ThrowLastError(true);
            if (CodeReaderLib.GetDecoderResultInt(handle, index, (int)DecoderResultProperty.Status, out int status) < 0)
                SystemInfo.ThrowLastError(true);

            // A nonzero SymbolTypeEx picks the extended table: codeType 1 with codeEx 1 becomes
            // Code11, while codeType 8192 with codeEx 0 becomes Code128; a value missing from the
            // chosen table becomes Unknown.
            return new Result(data, center, corners, Convert.ToBoolean(codeEx) ? SymbologyConverter.ConvertSymbologyEx(codeType) : SymbologyConverter.ConvertSymbology(codeType), (DecodeStatus)status, CodeReader.Result2D.FromHandle(handle, index));
        }

        internal Result(string data, Point2D center, Point2D[] corners, SymbologyType symbolType, DecodeStatus decodeStatus, Result2D? result2D)
        {
            // Rejects a null array or any count other than four, so every Result exposes exactly
            // four corners.
            if (corners == null || (corners.Length != 4))
            {
                throw new ArgumentException("Result should have 4 corners");
            }

            Data = data;
            Center = center;
            Corners = corners;
            SymbolType = symbolType;
            DecodeStatus = decodeStatus;
            Result2D = result2D;
        }


        private static string GetData(IntPtr decoderResult, int index)
        {
            int res = 0;
            // Hands the ANSI and wide result-data queries to StringUtilities; the status callback
            // stores into res, and x >= 0 marks a status as success.
            string retVal = StringUtilities.GetUnmanagedString<int, IntPtr>(
                new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    (StringBuilder buffer, ref IntPtr size) => CodeReaderLib.GetDecoderResultData(decoderResult, index, buffer, ref size),
                    (StringBuilder buffer, ref IntPtr size) => CodeReaderLib.GetDecoderResultDataW(decoderResult, index, buffer, ref size)
                },
                x => x >= 0,
                x => res = x);
            if (res < 0)
                SystemInfo.ThrowLastError(true);
            // A null string is stored as empty, so a Result built through FromHandle never carries
            // null Data.
            if (retVal == null)
                retVal = String.Empty;
            return retVal;
        }
        #endregion
    }
}
