namespace Evtetix.Cvb.Driver
{
	using System;

	/// <summary>
	/// A stream which has an explicit index, from 0..ImageCount-1.
	/// </summary>
	public abstract class IndexedStream : Stream
	{
		internal IndexedStream(
			Device device, AcquisitionInterface iface, Int32 streamIndex)
			: base(device, iface, streamIndex) { }

		internal IndexedStream(Device device, Int32 streamIndex)
			: base(device, streamIndex) { }

		/// <summary>
		/// Gets the number of images in the stream.
		/// </summary>
		public abstract Int32 ImageCount { get; }

		/// <summary>
		/// Gets or sets the current image index.
		/// </summary>
		public abstract Int32 ImageIndex { get; set; }

		/// <summary>
		/// Gets a value indicating whether the stream is indexed.
		/// </summary>
		public override sealed bool IsIndexed
		{
			get { return true; }
		}

		/// <summary>
		/// By default, a stream will only send as many images to its observers as its image
		/// count announces, and ceases the acquisition after that. Set this property to true
		/// to play back a stream endlessly instead.
		/// </summary>
		public bool LoopObservers { get; set; }

		/// <summary>
		/// Runs the acquisition loop for observers.
		/// </summary>
		protected override void ObservableAcquisitionLoop()
		{
			if (LoopObservers)
			{
				base.ObservableAcquisitionLoop();
				return;
			}

			// ImageCount is read once, so a count that changes during playback does not change the
			// number of waits. A failed wait uses up one of the images.
			for (int i = 0, count = ImageCount; i < count; i++)
			{
				try
				{
					var status = InnerWaitFor(MaxTimeoutValue, out StreamImage image);
					if (status == WaitStatus.Ok)
						SendImageToObservers(image);
					else if (status == WaitStatus.Abort)
						break;
				}
				catch (Exception e)
				{
					SendErrorToObservers(e);
				}
			}
			// The acquisition is stopped after the last image or after an Abort, so observers do
			// not receive more images.
			TryAbort();
		}
	}
}
