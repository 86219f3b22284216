/*
 * Declares the P/Invoke entry points of the native code reader library that the Decoder and Result
 * types call. A decoder handle comes from CreateDecoder, is tuned through the integer, string and
 * buffer property functions, and is passed with an image handle, a plane index and a
 * left/top/right/bottom rectangle to a decode function. The decode functions that return a
 * decoderResult handle feed the GetDecoderResult* queries, which take an index from 0 to the count
 * reported by GetDecoderResultCount minus one. Each function returns an int status, and the shown
 * callers treat a negative value as failure and raise it through SystemInfo.ThrowLastError.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// With no access modifier the class is internal, so these raw handles and status codes stay
    /// inside the assembly; its members are a constant and static extern functions, so nothing here
    /// holds state between calls.
    /// </summary>
    class CodeReaderLib
    {
        /// <summary>
        /// Library name shared by every DllImport below; the runtime loader resolves it and adds
        /// the platform's file naming, such as a .dll extension on Windows or a lib prefix and .so
        /// extension on Linux, so renaming the native binary breaks every call in this class.
        /// </summary>
        public const string CODEREADERLIB = "CVCodeReader";

        #region デコーダー管理

        /// <summary>
        ///  デコーダーを作成します。以後、*Result で始まる名称の関数を除くライブラリの関数を呼び出すと内部でデコーダーの情報をもとにコードを検出します。デコード結果は結果オブジェクトにて取得し、すべての関数の呼び出し後、デコーダーを使い終わったら関数CVCRDeleteXXXXを使い確保したデコーダーを破棄して下さい。
        /// </summary>
        /// <param name="decoder">デコーダーがセットされます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRCreateDecoder")]
        public static extern int CreateDecoder(out IntPtr decoder);
        #endregion

        #region デコーダープロパティ処理
        /// <summary>
        /// デコーダーのプロパティを取得します。
        /// </summary>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <param name="property">取得するプロパティIDを指定します。</param>
        /// <param name="value">取得した値がセットされます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyInt")]
        public static extern int GetPropertyInt(IntPtr decoder, Int32 property, out int value);
        
        /// <summary>
        /// デコーダーのプロパティを設定します。
        /// </summary>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <param name="property">設定するプロパティIDを指定します。</param>
        /// <param name="value">設定する値をセットします。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRSetPropertyInt")]
        public static extern int SetPropertyInt(IntPtr decoder, Int32 property, int value);
        
        /// <summary>
        /// Unlike GetPropertyInt, this variant takes an index besides the property id and writes a
        /// single Int32 for that index; like the other functions it reports success or failure only
        /// through its int return value.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyIntMulti")]
        public static extern int GetPropertyIntMulti(IntPtr decoder, Int32 property, Int32 index, out Int32 value);

        /// <summary>
        /// The caller supplies the target memory as a raw IntPtr and its size as a pointer-sized
        /// integer passed by ref, so the native side can read the capacity and may write a size
        /// back; the memory must stay valid and large enough for the whole call.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyIntsMulti")]
        public static extern int GetPropertyIntsMulti(IntPtr decoder, Int32 property, Int32 index, IntPtr value, ref IntPtr size);

        /// <summary>
        /// ANSI variant: the StringBuilder is marshalled as a narrow character buffer whose
        /// capacity should match the size passed in, and size is by ref so a length can come back.
        /// Being private, it is reachable only from inside this class.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyStringMulti", CharSet = CharSet.Ansi)]
        private static extern int GetPropertyStringMulti(IntPtr decoder, Int32 property, Int32 index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr size);
        /// <summary>
        /// Wide-character twin of the query above, marshalled as UTF-16 through CharSet.Unicode;
        /// Result.GetData pairs the ANSI and wide result-data functions in the same way when it
        /// reads decoded text.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyStringMultiW", CharSet = CharSet.Unicode)]
        private static extern int GetPropertyStringWMulti(IntPtr decoder, Int32 property, Int32 index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder value, ref IntPtr size);
        #endregion

        
        #region コードデコード処理（イメージ）
        /// <summary>
        /// デコーダーとイメージを指定しイメージ中のコードをデコードします。コード検出の情報はプロパティとして取得出来ます。
        /// </summary>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <param name="image">デコード対象となるCVIMGIMGの画像ハンドルをセットします。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRDecodeMultiImageRect")]
        public static extern int DecodeMultiImageRect(IntPtr decoder, IntPtr image, Int32 planeIndex, Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 timeout, Int32 numSymbols, out Int32 numSymbolsDetected);
        
        /// <summary>
        /// デコーダーとイメージを指定しイメージ中のコードをデコードします。
        /// </summary>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <param name="image">デコード対象となるCVIMGIMGの画像ハンドルをセットします。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRDecodeMultiImageWithResultRect")]
        public static extern int DecodeMultiImageWithResultRect(IntPtr decoder, IntPtr image, Int32 planeIndex, Int32 left, Int32 top, Int32 right, Int32 bottom, Int32 timeout, Int32 numSymbols, out IntPtr decoderResult);

        /// <summary>
        /// デコーダーとイメージを指定イメージ中のコードをデコードします（シンボル並列処理可能);
        /// </summary>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <param name="image">デコード対象となるCVIMGIMGの画像ハンドルをセットします。</param>
        /// <param name="decoderResult">デコード結果が取得されます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRDecodeMultiImageParallelizableRect")]
        public static extern int DecodeMultiImageParallelizableRect(IntPtr decoder, IntPtr image, int planeIndex, int left, int top, int right, int bottom, Int32 numSymbols, out IntPtr decoderResult);
        #endregion
        #region デコーダー結果出力
        /// <summary>
        /// デコード結果からデコーダーの検出コード数を取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="numDetectedCodes">検出したコード数がセットされます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultCount")]
        public static extern int GetDecoderResultCount(IntPtr decoderResult, out int numDetectedCodes);

        /// <summary>
        /// デコード結果から指定したインデックスのIntプロパティ値を取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="index">取得したい検出コードのIndexを指定します。0～CVCRGetDecoderResultCountで検出した数-1を指定出来ます。</param>
        /// <param name="property">取得したいプロパティIDを指定します。</param>
        /// <param name="value">取得したプロパティの値が取得されます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultInt")]
        public static extern int GetDecoderResultInt(IntPtr decoderResult, int index, int property, out int value);

        /// <summary>
        /// デコード結果から指定したインデックスのdoubleプロパティ値を取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="index">取得したい検出コードのIndexを指定します。0～CVCRGetDecoderResultCountで検出した数-1を指定出来ます。</param>
        /// <param name="property">取得したいプロパティIDを指定します。</param>
        /// <param name="value">取得したプロパティの値が取得されます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultDouble")]
        public static extern int GetDecoderResultDouble(IntPtr decoderResult, int index, int property, out Double value);

        /// <summary>
        /// デコード結果から指定したインデックスの検出コードの中心座標を取得します。
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultCenter")]
        public static extern int GetDecoderResultCenter(IntPtr decoderResult, int index, out Point2D value);

        /// <summary>
        /// デコード結果から指定したインデックスの検出コードの四隅の座標を取得します。
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultCorners")]
        public static extern int GetDecoderResultCorners(IntPtr decoderResult, int index, IntPtr value);

        /// <summary>
        /// デコード結果から指定したインデックスの検出コードのデコード結果文字列を取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="index">取得したい検出コードのIndexを指定します。0～CVCRGetDecoderResultCountで検出した数-1を指定出来ます。</param>
        /// <param name="value">取得したプロパティの値が取得されます。</param>
        /// <param name="size">valueのバッファサイズを指定します。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultData")]
        public static extern int GetDecoderResultData(IntPtr decoderResult, int index, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr size);

        /// <summary>
        /// デコード結果から指定したインデックスの検出コードのデコード結果文字列を取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="index">取得したい検出コードのIndexを指定します。0～CVCRGetDecoderResultCountで検出した数-1を指定出来ます。</param>
        /// <param name="value">取得したプロパティの値が取得されます。</param>
        /// <param name="size">valueのバッファサイズを指定します。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultDataW")]
        public static extern int GetDecoderResultDataW(IntPtr decoderResult, int index, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder value, ref IntPtr size);

        /// <summary>
        /// デコード結果からデコードが制限時間に達したかどうかを取得します。
        /// </summary>
        /// <param name="decoderResult">CVCRDecodeXXXXWithResultで取得したデコード結果をセットします。</param>
        /// <param name="timeLimitReached">取得したプロパティの値が取得されます。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetDecoderResultTimeLimitReached")]
        public static extern int GetDecoderResultTimeLimitReached(IntPtr decoderResult, out bool timeLimitReached);
        #endregion

        #region デコーダー文字列プロパティ処理
        /// <summary>
        /// Sets a string property; CharSet.Ansi marshals the managed string as a null-terminated
        /// ANSI copy, and size is passed by value because nothing is written back to the caller.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRSetPropertyString", CharSet = CharSet.Ansi)]
        public static extern int SetPropertyString(IntPtr decoder, Int32 property, string value, IntPtr size);
        /// <summary>
        /// Same setter for the wide entry point; CharSet.Unicode sends the string as UTF-16, so
        /// characters outside the ANSI code page are not narrowed on the way in.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRSetPropertyStringW", CharSet = CharSet.Unicode)]
        public static extern int SetPropertyStringW(IntPtr decoder, Int32 property, string value, IntPtr size);

        /// <summary>
        /// Reads a string property into a caller-created StringBuilder; its capacity bounds what
        /// the native side may write, and size goes by ref so a length can be reported back, the
        /// same query shape that Result.GetData drives through StringUtilities.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyString", CharSet = CharSet.Ansi)]
        public static extern int GetPropertyString(IntPtr decoder, Int32 property, [MarshalAs(UnmanagedType.LPStr)] StringBuilder value, ref IntPtr size);
        /// <summary>
        /// Wide counterpart of the getter above; the StringBuilder is marshalled as a UTF-16
        /// buffer, so its capacity is counted in characters rather than bytes.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyStringW", CharSet = CharSet.Unicode)]
        public static extern int GetPropertyStringW(IntPtr decoder, Int32 property, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder value, ref IntPtr size);
        #endregion

        #region デコーダーバッファプロパティ処理
        /// <summary>
        /// Passes a raw memory block by address together with its length; the managed side keeps
        /// ownership, so the memory must remain valid, and pinned if it is managed, until the call
        /// returns.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRSetPropertyBuffer")]
        public static extern int SetPropertyBuffer(IntPtr decoder, Int32 property, IntPtr value, IntPtr size);
        
        /// <summary>
        /// Unlike the string getters, value is an out IntPtr: the native side hands back a pointer
        /// instead of filling caller memory, while size travels by ref.
        /// </summary>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRGetPropertyBuffer")]
        public static extern int GetPropertyBuffer(IntPtr decoder, Int32 property, out IntPtr value, ref IntPtr size);
        #endregion

        #region レガシー処理
        /// <summary>
        /// デコーダーとイメージを指定しイメージ中のコードをデコードします。（CVの Version 9 以前の旧タイプです。DecodeMultiImage関数をお使い下さい。)
        /// </summary>
        /// <param name="image">デコード対象となるCVIMGIMGの画像ハンドルをセットします。</param>
        /// <param name="decoder">CVCRCreateXXXXにて取得したデコーダーを指定します。</param>
        /// <returns></returns>
        [DllImport(CODEREADERLIB, EntryPoint = "CVCRDecodeImageRect")]
        public static extern int DecodeImageRect(IntPtr image, int planeIndex, int left, int top, int right, int bottom, IntPtr decoder);
        #endregion
    }
}
