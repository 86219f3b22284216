/*
 * Declares the P/Invoke entry points into the native CVWebStreaming library for converters and
 * servers. Every function returns an int that callers treat as a failure when negative, and
 * objects come back as native handles through out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.WebStreaming
{
	internal class WebStreamingLib
	{
		/// <summary>
		/// Same library name as the literal in each DllImport below.
		/// </summary>
		public const string WEBSTREAMINGLIB = "CVWebStreaming";

		[DllImport("CVWebStreaming", EntryPoint = "CVWSCreateConverter")]
		public static extern int CreateConverter(int converterType, out IntPtr converter);

		/// <summary>
		/// Property ids are plain ints; the JPEG converter uses 0 for scale and 1 for quality.
		/// </summary>
		[DllImport("CVWebStreaming", EntryPoint = "CVWSSetPropertyAsInteger")]
		public static extern int SetPropertyAsInteger(IntPtr converter, int property, long value);

		[DllImport("CVWebStreaming", EntryPoint = "CVWSGetPropertyAsInteger")]
		public static extern int GetPropertyAsInteger(IntPtr converter, int property, out long value);

		/// <summary>
		/// The IP address is marshaled as an ANSI string; CreateServerW below takes it as UTF-16.
		/// </summary>
		[DllImport("CVWebStreaming", EntryPoint = "CVWSCreateServer", CharSet = CharSet.Ansi)]
		public static extern int CreateServer(string ipAddress, int port, IntPtr converter, out IntPtr server);

		[DllImport("CVWebStreaming", EntryPoint = "CVWSCreateServerW")]
		public static extern int CreateServerW([MarshalAs(UnmanagedType.LPWStr)] string ipAddress, int port, IntPtr converter, out IntPtr server);

		[DllImport("CVWebStreaming", EntryPoint = "CVWSServerGetPropertyAsInteger")]
		public static extern int ServerGetPropertyAsInteger(IntPtr server, int serverProperty, out long value);

		[DllImport("CVWebStreaming", EntryPoint = "CVWSStreamingAsyncSendImage")]
		public static extern int StreamingAsyncSendImage(IntPtr server, IntPtr img);

		[DllImport("CVWebStreaming", EntryPoint = "CVWSStreamingSyncSendImage")]
		public static extern int StreamingSyncSendImage(IntPtr server, IntPtr img);
	}
}
