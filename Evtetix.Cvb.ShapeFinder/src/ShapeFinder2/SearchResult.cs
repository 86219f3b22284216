/*
 * Immutable record of one ShapeFinder2 match, built from a native five-value entry and exposed
 * through the position, quality, scale and rotation interfaces.
 */
using System;

namespace Evtetix.Cvb.ShapeFinder2
{
	public readonly struct SearchResult : IPosition, IQualified, IScaled, IRotated
	{
		private readonly PrecisionMode precisionMode_;
		private readonly Point2Dd position_;
		private readonly double rotation_;
		private readonly double scale_;
		private readonly double quality_;

		internal SearchResult(PrecisionMode mode, double[] data)
		{
			this.precisionMode_ = mode;
			// Quality is read from index 2, which sits between the coordinates and the angle.
			this.quality_ = data[2];
			this.position_ = new Point2Dd(data[0], data[1]);
			// The native rotation arrives in degrees and is stored in radians, so 90 becomes π/2;
			// Rotation turns it back into an Angle with FromRadians.
			this.rotation_ = (data[3] / 180.0) * Math.PI;
			this.scale_ = data[4];
		}

		/// <summary>
		/// The PrecisionMode used to generated this search result.
		/// </summary>
		public PrecisionMode PrecisionMode
		{
			get { return this.precisionMode_; }
		}

		public Point2Dd Position
		{
			get { return this.position_; }
		}

		public double X
		{
			get { return this.position_.X; }
		}

		public double Y
		{
			get { return this.position_.Y; }
		}

		public Angle Rotation
		{
			get { return Angle.FromRadians(this.rotation_); }
		}

		public double Scale
		{
			get { return this.scale_; }
		}

		public double Quality
		{
			get { return this.quality_; }
		}
	}
}
