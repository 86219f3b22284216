using System;
using System.Net;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.WebStreaming
{
	/// <summary>
	/// Provides the functionality to transmit live images over a server in different formats.
	/// </summary>
	public class Server : INativeHandle, IDisposable
	{
		/// <summary>
		/// Owns the native server; Handle and IsDisposed both read through it.
		/// </summary>
		private readonly SafeCvbObjectHandle _handle;
		private readonly IPAddress _ipAddress;
		private readonly int _port;

		/// <summary>
		/// Initializes a new instance of the <see cref="Server"/> class.
		/// </summary>
		/// <param name="ipAddress">IP address of the server.</param>
		/// <param name="port">Port used for connecting with the server.</param>
		public Server(IPAddress ipAddress, int port)
			: this(ipAddress, port, new RawConverter())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Server"/> class.
		/// </summary>
		/// <param name="ipAddress">IP address of the server.</param>
		/// <param name="port">Port used for connecting with the server.</param>
		/// <param name="converter">Converter which specifies the format to use for the
		/// transmitted images.</param>
		public Server(IPAddress ipAddress, int port, Converter converter)
		{
			// Arguments are checked before the native server is created, so a null never reaches
			// the native call.
			if (ipAddress == null)
			{
				throw new ArgumentNullException("ipAddress");
			}
			if (converter == null)
			{
				throw new ArgumentNullException("converter");
			}
			IntPtr server;
			// Only the converter's native handle is passed; Server keeps no reference to the
			// converter object.
			if (WebStreamingLib.CreateServer(ipAddress.ToString(), port, converter.Handle, out server) < 0)
			{
				Utilities.SystemInfo.ThrowLastError(true);
			}
			// The handle is wrapped only after creation succeeded. On failure the constructor
			// throws and _handle stays null.
			_handle = new SafeCvbObjectHandle(server);
			_ipAddress = ipAddress;
			_port = port;
		}

		/// <summary>
		/// Occurs when the native handle is about to be disposed.
		/// </summary>
		public event NativeHandleEventDelegate ObjectDisposing;

		/// <summary>
		/// Gets the native object handle.
		/// </summary>
		/// <value>The native object handle.</value>
		public IntPtr Handle => _handle.NativeHandle;

		/// <summary>
		/// Gets a value indicating whether this object has been disposed.
		/// </summary>
		/// <value><c>True</c> if this instance is disposed; otherwise, <c>false</c>.</value>
		public bool IsDisposed => _handle.IsInvalid;

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Server"/> is reclaimed by garbage collection.
		/// </summary>
		~Server()
		{
			// Dispose(false) does nothing here, so _handle is never touched on this path. This
			// holds even when the constructor threw and left it null.
			Dispose(false);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <c>True</c> to release both managed and unmanaged resources;
		/// <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_handle.Dispose();
			}
		}


		/// <summary>
		/// Releases all resources used by this <see cref="Server"/>.
		/// </summary>
		public void Dispose()
		{
			// Subscribers run before the handle is released, so they can still use Handle. Their
			// exceptions are swallowed so disposal always completes.
			try
			{
				ObjectDisposing?.Invoke(this);
			}
			catch
			{

			}
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Gets the IP address of the server.
		/// </summary>
		/// <value>The IP address of the server.</value>
		public IPAddress IPAddress => _ipAddress;

		/// <summary>
		/// Gets the port of the server.
		/// </summary>
		/// <value>The port of the server.</value>
		public int Port => _port;

		/// <summary>
		/// Gets the number of active web connections.
		/// </summary>
		public int ActiveConnections
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("Server");
				}
				// Server property index 0 holds the connection count; the native long is narrowed
				// to int.
				if (WebStreamingLib.ServerGetPropertyAsInteger(Handle, 0, out var val) < 0)
				{
					Utilities.SystemInfo.ThrowLastError(true);
				}
				return (int)val;
			}
		}

		/// <summary>
		/// Sends an image to all subscribed clients.
		/// </summary>
		/// <param name="image">Image to transmit.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="image"/> must not be <c>null</c>.</exception>
		/// <exception cref="CvbException">
		/// Check <see cref="CvbException.NativeErrorCode"/> for detailed failure reason.
		/// </exception>
		public void SendSync(Image image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			// A negative native result becomes an exception. The image handle is passed as is and
			// must stay valid for the call.
			if (WebStreamingLib.StreamingSyncSendImage(Handle, image.Handle) < 0)
			{
				Utilities.SystemInfo.ThrowLastError(true);
			}
		}

		/// <summary>
		/// Sends an image to all subscribed clients.
		/// </summary>
		/// <param name="image">Image to transmit.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="image"/> must not be <c>null</c>.</exception>
		/// <exception cref="CvbException">
		/// Check <see cref="CvbException.NativeErrorCode"/> for detailed failure reason.
		/// </exception>
		public void SendAsync(Image image)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			if (WebStreamingLib.StreamingAsyncSendImage(Handle, image.Handle) < 0)
			{
				Utilities.SystemInfo.ThrowLastError(true);
			}
		}
	}
}
