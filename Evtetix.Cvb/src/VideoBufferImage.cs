/*
 * A buffer image from a video device that also records the frame time, read through device control
 * once when it is built.
 */
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Imaging;
using Evtetix.Cvb.Imaging.Processing;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
	public class VideoBufferImage : BufferImage
	{
		internal VideoBufferImage(VideoDevice device, BufferImage.ImageLayout layout)
			: base(device, layout)
		{
			FrameTime = VideoImage.GetFrameTime(device);
		}

		public UsTimeSpan FrameTime { get; private set; }
	}
}
