/*
 * Shows the adorned display's image size and pixel format as right-aligned text lines in the
 * bottom-right corner of the overlay canvas viewport, and fades that text as the mouse nears it.
 * The constructor subscribes to overlay canvas replacement, image source changes and mouse moves
 * on the display. An image source change rebuilds the text lines and invalidates the visual.
 * OnRender lays the lines out and records the block's top-left corner, and the mouse handler reads
 * that corner to set Visibility and Opacity, so fading starts only after a first render.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

//! The `.Adorners` namespace offers various adorners which can be used to customize the view of elements within the `.Controls.Display`.
namespace Evtetix.Cvb.Wpf.Adorners
{
	/// <summary>
	///     A simple adorner to display information about the adorned image.
	/// </summary>
	public class ImageInfoAdorner : TextAdorner
	{
		#region Constants

		/// <summary>
		/// Default distance from the viewport's right and bottom edges to the bottom-right corner
		/// of the text block.
		/// </summary>
		public const double DefaultAnchorDistance = 20;
		/// <summary>
		/// The mouse handler only dims or hides the text once the pointer is within this distance
		/// to the right of and below the text block's top-left corner.
		/// </summary>
		private const double FadeDistance = 60;

		#endregion

		#region Dependency Properties

		/// <summary>
		/// Visibility is overwritten by the mouse handler, so this holds the value to restore when
		/// the pointer moves away from the hidden zone.
		/// </summary>
		public static readonly DependencyProperty AdornerVisibilityProperty = DependencyProperty.Register("AdornerVisibility", typeof (Visibility), typeof (ImageInfoAdorner), new PropertyMetadata(Visibility.Visible));
		/// <summary>
		/// AffectsRender reruns OnRender on change, which moves the text and updates the corner
		/// used for fading.
		/// </summary>
		public static readonly DependencyProperty AnchorRightProperty = DependencyProperty.Register("AnchorRight", typeof (double), typeof (ImageInfoAdorner), new FrameworkPropertyMetadata(DefaultAnchorDistance, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty AnchorBottomProperty = DependencyProperty.Register("AnchorBottom", typeof (double), typeof (ImageInfoAdorner), new FrameworkPropertyMetadata(DefaultAnchorDistance, FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion

		#region Construction

		/// <summary>
		///     Constructs a new instance of type <see cref="ImageInfoAdorner" />.
		/// </summary>
		/// <param name="adornedDisplay">The <see cref="Display" /> to be adorned.</param>
		public ImageInfoAdorner(Display adornedDisplay) : base(adornedDisplay)
		{
			// Tracks replacement of the display's overlay canvas so the SizeChanged subscription
			// follows the current canvas.
			_overlayCanvasChangeNotifier = new PropertyChangeNotifier(adornedDisplay, Display.OverlayCanvasProperty);
			_overlayCanvasChangeNotifier.ValueChanged += DisplayOverlayCanvas_ValueChanged;
			// Passing true registers the handler for handled events too, so it still runs when
			// another handler has marked the event handled.
			adornedDisplay.AddHandler(Display.ImageSourceChangedEvent, new EventHandler<ImageSourceChangedEventArgs>(Display_ImageSourceChanged), true);
			adornedDisplay.AddHandler(MouseMoveEvent, new MouseEventHandler(Display_MouseMove), true);
			// Builds the text lines from whatever image the display already holds, since no change
			// event has fired yet.
			Display_ImageSourceChanged(adornedDisplay, new ImageSourceChangedEventArgs(Display.ImageSourceChangedEvent, adornedDisplay, null, null));
		}

		#endregion

		#region Properties

		public Visibility AdornerVisibility
		{
			get { return (Visibility) GetValue(AdornerVisibilityProperty); }
			set { SetValue(AdornerVisibilityProperty, value); }
		}

		public double AnchorRight
		{
			get { return (double) GetValue(AnchorRightProperty); }
			set { SetValue(AnchorRightProperty, value); }
		}

		public double AnchorBottom
		{
			get { return (double) GetValue(AnchorBottomProperty); }
			set { SetValue(AnchorBottomProperty, value); }
		}

		#endregion

		#region Event Handling

		private void OverlayCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			InvalidateVisual();
		}

		/// <summary>
		/// Moves the SizeChanged subscription from the old canvas to the new one, so a resize
		/// re-renders the text against the new viewport size.
		/// </summary>
		private void DisplayOverlayCanvas_ValueChanged(object sender, PropertyValueChangedEventArgs<object> e)
		{
			var oldCanvas = e.OldValue as DisplayCanvas;
			if (oldCanvas != null) oldCanvas.SizeChanged -= OverlayCanvas_SizeChanged;
			var newCanvas = e.NewValue as DisplayCanvas;
			if (newCanvas != null) newCanvas.SizeChanged += OverlayCanvas_SizeChanged;
		}

		/// <summary>
		/// Image takes precedence over ImageSource. Three planes of one data type give "3x " plus
		/// that type, while mixed types list every plane in brackets. With neither source, the null
		/// lines make OnRender draw nothing.
		/// </summary>
		private void Display_ImageSourceChanged(object sender, ImageSourceChangedEventArgs arg)
		{
			var display = sender as Display;
			if (display.Image != null)
			{
				_infoLines = new[]
				{
					string.Format("{0}x{1}", display.Image.Size.Width, display.Image.Size.Height),
					display.Image.Planes.All(p => display.Image.Planes[0].DataType == p.DataType)
						? display.Image.Planes.Count + "x " + display.Image.Planes[0].DataType
						: display.Image.Planes.Count + " [" + string.Join(";", display.Image.Planes.Select(p => p.ToString()).ToArray()) + "]"
				};
			}
			else if (display.ImageSource != null)
			{
				_infoLines = new[]
				{
					string.Format("{0}x{1}", display.ImageSource.PixelWidth, display.ImageSource.PixelHeight),
					display.ImageSource.Format.ToString()
				};
			}
			else _infoLines = null;
			InvalidateVisual();
		}

		/// <summary>
		/// With the block's corner at (500,400), textEdge is (470,370). A mouse at (480,390) hides
		/// the text. At (455,390) only X is outside, so the distance is 470-455=15 and the opacity
		/// is 15/30=0.5. At (430,390) the mouse is outside the 60 band, so the opacity is 1.
		/// </summary>
		private void Display_MouseMove(object sender, MouseEventArgs e)
		{
			if (double.IsNaN(_leftTopMost.X) || double.IsNaN(_leftTopMost.Y)) return;

			var mouse = Mouse.GetPosition(this);
			if (mouse.X >= _leftTopMost.X - FadeDistance && mouse.Y >= _leftTopMost.Y - FadeDistance)
			{
				var textEdge = new Point(_leftTopMost.X - 30, _leftTopMost.Y - 30);
				if (mouse.X >= textEdge.X && mouse.Y >= textEdge.Y)
				{
					Visibility = Visibility.Hidden;
					Opacity = 0;
				}
				else
				{
					Visibility = AdornerVisibility;

					double shortDistance;
					if (mouse.X >= textEdge.X) shortDistance = Math.Abs(textEdge.Y - mouse.Y);
					else if (mouse.Y >= textEdge.Y) shortDistance = Math.Abs(textEdge.X - mouse.X);
					else shortDistance = Math.Abs((textEdge - mouse).Length);

					Opacity = shortDistance / 30;
				}
			}
			else
			{
				Visibility = AdornerVisibility;
				Opacity = 1;
			}
		}

		#endregion

		#region Overrides

		private readonly PropertyChangeNotifier _overlayCanvasChangeNotifier;
		/// <summary>
		/// NaN until the first render and read by the mouse handler.
		/// </summary>
		private Point _leftTopMost = new Point(double.NaN, double.NaN);
		private string[] _infoLines;

		/// <summary>
		///     Renders the adorner.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			//Check if all necessary params are set.
			if (_infoLines == null || double.IsNaN(AnchorRight) || double.IsNaN(AnchorBottom)) return;

			//Check if the adorned element is correct.
			var display = AdornedElement as Display;
			if (display == null || display.OverlayCanvas == null) return;

			//Check the size of the image and write the text
			var viewportSize = new Size(display.OverlayCanvas.ViewportWidth, display.OverlayCanvas.ViewportHeight);
			if (double.IsNaN(viewportSize.Width) || double.IsNaN(viewportSize.Height)) return;

			var formattedStrings = new FormattedText[_infoLines.Length];
			for (var i = 0; i < _infoLines.Length; ++i)
			{
				formattedStrings[i] = NewDefaultText(_infoLines[i]);
			}

			// Bottom-right anchor of the text block. A viewport of 800x600 with both anchors at 20
			// gives (780,580).
			var activeTextPoint = new Point(viewportSize.Width - AnchorRight, viewportSize.Height - AnchorBottom);
			var currentTextPoint = activeTextPoint;
			//enumerate from behind, as the lines are stacked upwards from the bottom anchor
			for (var i = _infoLines.Length - 1; i >= 0; --i)
			{
				// The widest line determines the block's left edge.
				if (currentTextPoint.X - formattedStrings[i].Width < activeTextPoint.X)
				{
					activeTextPoint.X = currentTextPoint.X - formattedStrings[i].Width;
				}
				// Each line is right-aligned and drawn above the previous one, starting from the
				// bottom line.
				var lineAnchor = new Point(currentTextPoint.X - formattedStrings[i].Width, currentTextPoint.Y - formattedStrings[i].Height);
				currentTextPoint.Y -= formattedStrings[i].Height;
				DrawString(drawingContext, formattedStrings[i], lineAnchor);
			}

			//save the leftTopMost point
			_leftTopMost.X = activeTextPoint.X;
			// After the loop, Y is the top of the whole block.
			_leftTopMost.Y = currentTextPoint.Y;
		}

		#endregion
	}
}
