using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// Note: The layout has to perfectly match the native VPAEntry
	/// </summary>
	struct VPAEntry
	{
		/// <summary>
		/// Field order and types define the layout shared with native code; reordering or changing
		/// either from nint breaks interop.
		/// </summary>
		nint xEntry_;
		nint yEntry_;

		public nint XEntry
		{
			get { return this.xEntry_; }
			set { this.xEntry_ = value; }
		}
		public nint YEntry
		{
			get { return this.yEntry_; }
			set { this.yEntry_ = value; }
		}

		public VPAEntry(nint xEntry, nint yEntry)
		{
			this.xEntry_ = xEntry;
			this.yEntry_ = yEntry;
		}

		public override string ToString()
		{
			return "[" + this.XEntry.ToString() + ";" + this.YEntry.ToString() + "]";
		}
	}
}
