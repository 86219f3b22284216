using System;

namespace Evtetix.Cvb.WebStreaming
{
	/// <summary>
	/// Represents a converter which allows the transmission of JPEG encoded images.
	/// </summary>
	public class JpegConverter : Converter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="JpegConverter"/> class.
		/// </summary>
		public JpegConverter()
			: base(ConverterType.Jpeg)
		{
		}

		/// <summary>
		/// Gets or sets the image resize coefficient for JPEG converters.
		/// </summary>
		public int Scale
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("JpegConverter");
				}
				// Native property index 0 is the one both Scale accessors use; Quality uses index
				// 1.
				if (WebStreamingLib.GetPropertyAsInteger(Handle, 0, out var value) < 0)
				{
					Utilities.SystemInfo.ThrowLastError(true);
				}
				// The native value is a long; values set through this property lie in 1 to 16, so
				// the cast keeps them.
				return (int)value;
			}
			set
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("JpegConverter");
				}
				// Out-of-range values are rejected before any native call, so the converter only
				// receives 1 to 16.
				if (value < 1 || value > 16)
				{
					throw new ArgumentOutOfRangeException("value", "Scale must be in range 1...16");
				}
				if (WebStreamingLib.SetPropertyAsInteger(Handle, 0, value) < 0)
				{
					Utilities.SystemInfo.ThrowLastError(true);
				}
			}
		}

		/// <summary>
		/// Gets or sets the compression quality for JPEG converters.
		/// </summary>
		public int Quality
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("JpegConverter");
				}
				if (WebStreamingLib.GetPropertyAsInteger(Handle, 1, out var value) < 0)
				{
					Utilities.SystemInfo.ThrowLastError(true);
				}
				return (int)value;
			}
			set
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException("JpegConverter");
				}
				// As with Scale, only 1 to 100 reach the native converter.
				if (value < 1 || value > 100)
				{
					throw new ArgumentOutOfRangeException("value", "Quality must be in range 1...100");
				}
				if (WebStreamingLib.SetPropertyAsInteger(Handle, 1, value) < 0)
				{
					Utilities.SystemInfo.ThrowLastError(true);
				}
			}
		}
	}
}
