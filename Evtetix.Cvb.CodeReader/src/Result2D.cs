/*
 * Carries the 2D-specific details of one decoded symbol: error-correction codeword counts, a
 * quality value, rows, columns, size and composite type. FromHandle reads these for one result
 * index from a native decoder result. If the width or height query fails, or either value is zero,
 * it returns null, meaning there is no 2D data. A failure on any of the later integer queries goes
 * to ThrowLastError instead.
 */
using System;

namespace Evtetix.Cvb.CodeReader;

public readonly struct Result2D
{
    /// <summary>
    /// The members are the integers that the library reports for the composite type. FromHandle
    /// casts the raw integer without checking it against them.
    /// </summary>
    public enum CompositeType
    {
        None = 0,

        CCA = 0x80,
        CCB = 0x100,
        CCC = 0x200,
    }
	#region C#

	public int ErrorCorrectionCodewords { get; }


	public int ErrorCorrectionErasureCodewords { get; }


	public int Quality { get; }


	public int Rows { get; }


	public int Columns { get; }


	public Size2Dd Size { get; }


	public CompositeType Composite { get; }

	#endregion

	#region Basic Infrastructure

	internal static Result2D? FromHandle(IntPtr decoderResult, int index)
	{
		double width;
		if (CodeReaderLib.GetDecoderResultDouble(decoderResult, index, (int)ResultPropertyDouble.Width, out width) < 0)
		{
			return null;
		}

		double height;
		if (CodeReaderLib.GetDecoderResultDouble(decoderResult, index, (int)ResultPropertyDouble.Height, out height) < 0)
		{
			return null;
		}

		var size = new Size2Dd(width, height);
		// An exact zero in either dimension, for example width 12.5 and height 0, returns null
		// rather than a result.
		if (size.Width == 0 || size.Height == 0)
		{
			return null;
		}

		int ecc;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.ErrorCorrectionCodewords, out ecc) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		int eccErasure;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.ErrorCorrectionErasureCodewords, out eccErasure) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		int quality;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.Quality, out quality) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		int rows;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.Rows, out rows) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		int columns;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.Columns, out columns) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		int composite;
		if (CodeReaderLib.GetDecoderResultInt(decoderResult, index, (int)ResultPropertyInt.CompositeType, out composite) < 0)
		{
			Utilities.SystemInfo.ThrowLastError(true);
		}

		// The values are passed in the constructor's order. All properties are get-only on a
		// readonly struct, so a Result2D does not change after construction.
		return new Result2D(ecc, eccErasure, quality, rows, columns, size, (CompositeType)composite);
	}

	public Result2D(int errorCorrectionCodewords, int errorCorrectionErasureCodewords, int quality, int rows, int columns,
		Size2Dd size, CompositeType compositeType)
	{
		ErrorCorrectionCodewords = errorCorrectionCodewords;
		ErrorCorrectionErasureCodewords = errorCorrectionErasureCodewords;
		Quality = quality;
		Rows = rows;
		Columns = columns;
		Size = size;
		Composite = compositeType;
	}

	#endregion
}
