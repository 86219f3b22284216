namespace Evtetix.Cvb.Driver
{
	using System;
	using Evtetix.Cvb.Runtime.InteropServices;
	
	/// <summary>
	/// A concrete Image class which is either a generic, external buffer or a native one mapped
	/// from the driverLib.
	/// </summary>
	public abstract class StreamImage : Image
	{
		/// <summary>
		/// Gets a raw timestamp.
		/// </summary>
		public Double RawTimestamp { get; protected internal set; }

		/// <summary>
		/// NaN marks that no timestamp has been set. Subclasses set RawTimestamp when one is known.
		/// </summary>
		protected internal StreamImage(IntPtr handle)
			: base(handle, ShareObject.Yes, UseMemoryPressure.No) { this.RawTimestamp = Double.NaN; }
	}
}
