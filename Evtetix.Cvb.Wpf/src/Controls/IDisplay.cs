using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evtetix.Cvb.Wpf.Controls {
	/// <summary>
	/// Defines members for classes that are able to display images.
	/// </summary>
	public interface IDisplay : IInputElement {
		/// <summary>
		/// Occurs when the actual value of ZoomCenter has been changed.
		/// Usually, actual and set values differ only in the context of animations.
		/// </summary>
		event EventHandler<DisplayZoomEventArgs> ActualZoomCenterChanged;
		/// <summary>
		/// Occurs when the actual value of ZomFactor has been changed.
		/// Usually, actual and set values differ only in the context of animations.
		/// </summary>
		event EventHandler<DisplayZoomEventArgs> ActualZoomFactorChanged;
		/// <summary>
		/// Occurs when the set value of ZoomCenter has been changed. Even in cases when actual
		/// and set value of this property usually do not differ (see description of property),
		/// the event is fired twice, e.g. when an animation ends restoring the old value.
		/// Usually, event is fired twice in the context of an animated zoom operation.
		/// </summary>
		event EventHandler<DisplayZoomEventArgs> ZoomCenterChanged;
		/// <summary>
		/// Occurs when the set value of ZoomFactor has been changed. Even in cases when actual
		/// and set value of this property usually do not differ (see description of property),
		/// the event is fired twice, e.g. when an animation ends restoring the old value.
		/// Usually, event is fired twice in the context of an animated zoom operation.
		/// </summary>
		event EventHandler<DisplayZoomEventArgs> ZoomFactorChanged;


		/// <summary>
		/// Returns the actual value of the ZoomCenter property.
		/// Usually actual and set values differ only in the context of
		/// animations.
		/// </summary>
		Point ActualZoomCenter { get; }
		/// <summary>
		/// Returns the actual value of the ZoomFactor property.
		/// Usually actual and set values differ only in the context of
		/// animations.
		/// </summary>
		double ActualZoomFactor { get; }
		/// <summary>
		/// Holds a reference to an image object. The reference may be
		/// null (VB.NET: Nothing).
		/// </summary>
		Evtetix.Cvb.Image Image { get; set; }
		/// <summary>
		/// Gets or sets a scaling mode to use when the BitmapSource property points
		/// to a BitmapSource object that has more significant bits than the
		/// device. Higher values will be scaled to match the limits of the display device bitdepth. The
		/// mapping might be a linear mapping as defined by the scale factors from HighBitScale
		/// and HighBitOffset or can be gamma-corrected (defined by DefaultGamma).
		/// </summary>
		HighBitScaleMode HighBitScaleMode { get; set; }
		/// <summary>
		/// Holds a reference to a bitmap source. The reference may be
		/// null (VB.NET: Nothing).
		/// </summary>
		System.Windows.Media.Imaging.BitmapSource ImageSource { get; set; }
		/// <summary>
		/// Indicates whether animations are turned on or off.
		/// </summary>
		bool IsAnimated { get; set; }
		/// <summary>
		/// Indicates whether an animation operation is currently running or not.
		/// </summary>
		bool IsAnimationInProgress { get; }
		/// <summary>
		/// Indicates whether stretching is done or not.
		/// </summary>
		bool IsInStretchMode { get; }
		/// <summary>
		/// Indicates whether zooming is possible or not.
		/// </summary>
		bool IsZoomActive { get;  }
		/// <summary>
		/// Indicates the current zoom factor needed to show the image
		/// completely and fully stretched. The property's value is only valid
		/// if IsInStretchMode is true.
		/// </summary>
		double StretchZoomFactor { get; }

		/// <summary>
		/// Defines the point around which ZoomFactor operations are being performed.
		/// </summary>
		Point ZoomCenter { get; set; }
		/// <summary>
		/// Holds the current zoom factor. Zoomed images are centered in the middle
		/// of the control area. After a zoom operation, the zoomed image is moved
		/// towards the image center as much as it is needed to cover up empty
		/// display areas.
		/// </summary>
		double ZoomFactor { get; set; }

		/// <summary>
		/// Forces the control to redraw an image after an content update.
		/// </summary>
		void RedrawImage();

	}

}
