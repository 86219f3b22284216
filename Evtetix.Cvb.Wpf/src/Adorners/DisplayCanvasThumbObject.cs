using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;
using Evtetix.Cvb.Wpf.Overlays;

//! The `.Adorners` namespace offers various adorners which can be used to customize the view of elements within the `.Controls.Display`.
namespace Evtetix.Cvb.Wpf.Adorners
{
	/// <summary>
	///     Base class for adorners with a thumb object.
	/// </summary>
	/// <remarks>
	///     This class is provided to simplify the implementation of adorners for the <see cref="Controls.DisplayCanvas"/>.
	///     Especially in regards to coordinate rounding and limiting the adorner's placement.
	/// </remarks>
	public abstract class DisplayCanvasThumbObject : Thumb
	{
		public static readonly DependencyProperty PlacementLimitsProperty = DependencyProperty.Register("PlacementLimits", typeof (PlacementMode), typeof (DisplayCanvasThumbObject), new PropertyMetadata(PlacementMode.StayInsideImage));
		public PlacementMode PlacementLimits
		{
			get { return (PlacementMode)GetValue(PlacementLimitsProperty); }
			set { SetValue(PlacementLimitsProperty, value); }
		}
		protected const PlacementMode PlacementLimitsDefault = PlacementMode.StayInsideImage;

		public static readonly DependencyProperty CoordinatesProperty = DependencyProperty.Register("Coordinates", typeof (CoordinateMode), typeof (DisplayCanvasThumbObject), new PropertyMetadata(CoordinateMode.Pixel));
		public CoordinateMode Coordinates
		{
			get { return (CoordinateMode)GetValue(CoordinatesProperty); }
			set { SetValue(CoordinatesProperty, value); }
		}
		protected const CoordinateMode CoordinatesDefault = CoordinateMode.Pixel;

		/// <summary>
		///     Initialize the adorner with default values.
		/// </summary>
		public DisplayCanvasThumbObject()
		{
			DragStarted += DisplayCanvasThumbObject_DragStarted;
			DragDelta += DisplayCanvasThumbObject_DragDelta;
		}

		public DisplayCanvas Canvas { get; private set; }
		public OverlayBase Overlay { get; private set; }

		/// <summary>
		///     Resolves the overlay and its canvas on dragging start.
		/// </summary>
		private void DisplayCanvasThumbObject_DragStarted(object sender, DragStartedEventArgs e)
		{
			// Overlay and canvas are resolved again at every drag start, so they follow whatever
			// the DataContext is at that moment; they stay null when the DataContext is not an
			// overlay.
			Overlay = DataContext as OverlayBase;
			Canvas = Overlay != null ? Overlay.FindVisualParent<DisplayCanvas>() : null;
			OnDragStarted(e);
		}

		/// <summary>
		///     Forwards dragging of the adorner to <see cref="OnDragDelta"/>.
		/// </summary>
		private void DisplayCanvasThumbObject_DragDelta(object sender, DragDeltaEventArgs e)
		{
			OnDragDelta(e);
		}

		protected virtual void OnDragStarted(DragStartedEventArgs e)
		{
		}

		protected virtual void OnDragDelta(DragDeltaEventArgs e)
		{
		}

		/// <summary>
		/// Clamps a rectangle given by its edges into the image or control area, then rounds it in
		/// pixel mode. A shape that hits an edge is moved, not shrunk, as long as its size is kept.
		/// With ignoreSize, or a NaN right or bottom edge, only the left and top edges are clamped.
		/// </summary>
		protected virtual void ApplyCoordinateRestrictions(ref double left, ref double top, ref double right, ref double bottom, bool ignoreSize)
		{
			// Sizes are taken before any clamping so the shape can be shifted while keeping its
			// width and height.
			var sizex = Math.Abs(right - left);
			var sizey = Math.Abs(bottom - top);

			switch (PlacementLimits)
			{
				case PlacementMode.StayInsideImage:
					{
						// Left-top territory shared by Image and Control
						if (left < 0)
						{
							left = 0;
							right = left + sizex;
						}
						if (top < 0)
						{
							top = 0;
							bottom = top + sizey;
						}

						if (Canvas != null)
						{
							var boundingWidth = double.NaN;
							var boundingHeight = double.NaN;

							// Check context because adorners can be located also on Display (outside of extent)
							if (DataContext is ImageOverlay)
							{
								// For an image overlay the last valid pixel index is the bound: a
								// 640-pixel-wide image gives a bound of 639.
								if (Canvas.ImageSource != null)
								{
									boundingWidth = Canvas.ImageSource.PixelWidth - 1;
									boundingHeight = Canvas.ImageSource.PixelHeight - 1;
								}
							}
							else if (DataContext is ControlOverlay)
							{
								// A control overlay is bounded by the canvas's rendered size, not
								// by the image.
								boundingWidth = Canvas.ActualWidth;
								boundingHeight = Canvas.ActualHeight;
							}

							// Without an image, or for any other data context, only the left and
							// top edges are clamped.
							if (!double.IsNaN(boundingWidth) && !double.IsNaN(boundingHeight))
							{
								if (!double.IsNaN(right) && ignoreSize == false)
								{
									if (right >= boundingWidth)
									{
										right = boundingWidth;
										left = right - sizex;
									}
								}
								else
								{
									if (left >= boundingWidth)
									{
										left = boundingWidth;
									}
								}

								if (!double.IsNaN(bottom) && ignoreSize == false)
								{
									if (bottom >= boundingHeight)
									{
										bottom = boundingHeight;
										top = bottom - sizey;
									}
								}
								else
								{
									if (top >= boundingHeight)
									{
										top = boundingHeight;
									}
								}
							}
						}
					}
					break;
			}

			// Rounding happens after clamping, so a clamped edge such as 639 stays on a whole
			// pixel.
			switch (Coordinates)
			{
				case CoordinateMode.Pixel:
					left = Math.Round(left);
					top = Math.Round(top);
					right = Math.Round(right);
					bottom = Math.Round(bottom);
					break;
				case CoordinateMode.SubPixel:
					break;
			}

			// Keeps the rectangle from being inverted; a shape wider than the bound ends up with
			// right equal to left.
			if (right < left) right = left;
			if (bottom < top) bottom = top;
		}
	}
}
