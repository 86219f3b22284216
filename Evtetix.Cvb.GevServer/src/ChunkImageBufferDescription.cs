using System;
using System.Diagnostics;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// Configures a <see cref="ChunkBuffer"/>
	/// </summary>
	public class ChunkImageBufferDescription : ImageBufferDescription
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint _totalPayloadSize;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint _layoutId;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ChunkImageBufferDescription"/> class
		/// </summary>
		public ChunkImageBufferDescription(Size2D size, ColorModel colorModel, DataType dataType, int totalPayloadSize)
			: this(size, PfncFormatValue.From(colorModel, dataType), totalPayloadSize)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ChunkImageBufferDescription"/> class
		/// </summary>
		public ChunkImageBufferDescription(Size2D size, PfncFormat pixelFormat, int totalPayloadSize)
			: base(size, pixelFormat)
		{
			// Four bytes is the smallest payload accepted here; smaller or negative sizes throw.
			if (totalPayloadSize < 4)
				throw new ArgumentOutOfRangeException(nameof(totalPayloadSize), "Must at least large enough to hold a chunk");

			// The cast is safe because negative values were rejected above.
			_totalPayloadSize = (uint)totalPayloadSize;
		}
		#endregion

		#region Internals

		internal GevServerLib.ExtendedChunkImageDataBlock ChunkImageDataBlock
		{
			get
			{
				var xcidb =  new GevServerLib.ExtendedChunkImageDataBlock()
				{
					BaseInfo = ImageDataBlock,
					ChunkPayloadSize = _totalPayloadSize,
					ChunkLayoutId = _layoutId,
				};
				// BaseInfo is copied from the image description and then retagged, so the payload
				// type is always ChunkImage here.
				xcidb.BaseInfo.PayloadType = GevServerLib.PayloadType.ChunkImage;
				return xcidb;
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Size of the complete chunk data block in bytes (at least large enough to hold a single chunk)
		/// </summary>
		public int TotalPayloadSize
		{
			get { return (int)_totalPayloadSize; }
			set
			{
				// This repeats the constructor check so the minimum of four also holds after
				// construction.
				if (value < 4)
					throw new ArgumentOutOfRangeException(nameof(TotalPayloadSize), "Must at least large enough to hold a chunk");

				_totalPayloadSize = (uint)value;
			}
		}

		/// <summary>
		/// Layout identifier (must be larger or equal to 0)
		/// </summary>
		public int LayoutId
		{
			get { return (int)_layoutId; }
			set
			{
				// Negatives are rejected, so the cast to uint never wraps.
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(LayoutId), "Layout identifier must be larger or equal to 0");

				_layoutId = (uint)value;
			}
		}
		#endregion
	}
}
