using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Evtetix.Cvb.Wpf.Adorners;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
	#region Dependency properties for displaying overlays with ImageOverlay base class.

	/// <summary>
	/// Base class for overlay items which are placed on itop of an ImageDisplay control.
	/// </summary>
	public class ImageOverlay : OverlayBase
	{
		#region Dependency properties

		/// <summary>
		/// A dependency property, denoting whether content is scaled according to the zoom factor of the Image Display.
		/// </summary>
		public static readonly DependencyProperty AutoScaleContentProperty
			= DisplayCanvas.AutoScaleContentProperty.AddOwner(typeof(ImageOverlay),
				new FrameworkPropertyMetadata(AutoScaleContent.RenderTransform,
					FrameworkPropertyMetadataOptions.AffectsParentArrange
					| FrameworkPropertyMetadataOptions.AffectsRender,
					OnAutoScaleContentChanged));

		/// <summary>
		/// Both transforms are read-only and only ever produced by coercion. A change of
		/// AutoScaleContent must re-run their coerce callbacks or they keep the old scale.
		/// </summary>
		static void OnAutoScaleContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			d.CoerceValue(ScaledTransformProperty);
			d.CoerceValue(NonScaledTransformProperty);
		}

		/// <summary>
		/// Denotes whether the content is scaled according to the zoom factor of the ImageDisplay. 
		/// Default value: AutoScaleContent.RenderTransform.
		/// </summary>
		[TypeConverter(typeof(EnumConverter))]
		public AutoScaleContent AutoScaleContent
		{
			get { return (AutoScaleContent)GetValue(AutoScaleContentProperty); }
			set { SetValue(AutoScaleContentProperty, value); }
		}

		/// <summary>
		/// A dependency property denoting whether coordinates are given in pixel indices or pixel coordinates.
		/// </summary>
		public static readonly DependencyProperty PixelCoordinateSystemProperty
			= DisplayCanvas.PixelCoordinateSystemProperty
				.AddOwner(typeof(ImageOverlay), new FrameworkPropertyMetadata(PixelCoordinateSystem.Barycentric, FrameworkPropertyMetadataOptions.AffectsParentArrange));

		/// <summary>
		/// Denotes whether coordinates are given in pixel indices or pixel coordinates.
		/// </summary>
		[TypeConverter(typeof(EnumConverter))]
		public PixelCoordinateSystem PixelCoordinateSystem
		{
			get { return (PixelCoordinateSystem)GetValue(PixelCoordinateSystemProperty); }
			set { SetValue(PixelCoordinateSystemProperty, value); }
		}

		/// <summary>
		/// The default coordinate mode for this overlay.
		/// </summary>
		protected const CoordinateMode CoordinatesDefault = CoordinateMode.Pixel;

		/// <summary>
		/// A dependency property denoting the coordinate mode for this overlay.
		/// </summary>
		public static readonly DependencyProperty CoordinatesProperty
			= DependencyProperty.Register(nameof(Coordinates),
				typeof(CoordinateMode), typeof(ImageOverlay),
				new PropertyMetadata(CoordinatesDefault, OnCoordinateModeChanged));

		/// <summary>
		/// Denotes the coordinate mode for this overlay.
		/// </summary>
		public CoordinateMode Coordinates
		{
			get { return (CoordinateMode)GetValue(CoordinatesProperty); }
			set { SetValue(CoordinatesProperty, value); }
		}

		/// <summary>
		/// Re-coerces all eight position values so switching to or from Pixel mode takes effect at
		/// once. Coercion works on the base value, so Left 3.7 shows as 3 in Pixel mode and returns
		/// to 3.7 in any other mode.
		/// </summary>
		static void OnCoordinateModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			d.CoerceValue(OverlayXProperty);
			d.CoerceValue(OverlayYProperty);
			d.CoerceValue(OverlayWidthProperty);
			d.CoerceValue(OverlayHeightProperty);
			d.CoerceValue(LeftProperty);
			d.CoerceValue(TopProperty);
			d.CoerceValue(RightProperty);
			d.CoerceValue(BottomProperty);
		}

		/// <summary>
		/// A dependency property denoting the transform that is the inverse of the transformation applied to the content according to the <code>AutoScaleContent</code> setting.
		/// This property is useful when rendering a visual where the shape should not change as a result of the AutoScaleContent property value, 
		/// such as a circle marking with constant radius. 
		/// </summary>
		public static readonly DependencyProperty NonScaledTransformProperty;

		private static readonly DependencyPropertyKey NonScaledTransformKey
			= DependencyProperty.RegisterReadOnly(nameof(NonScaledTransform), typeof(Transform), typeof(ImageOverlay),
				new PropertyMetadata(Transform.Identity, null, CoerceNonScaledTransform));

		/// <summary>
		/// Returns the inverse of the zoom scale, for example a 0.25 scale for zoom 4. Off and a
		/// NaN zoom, which means no canvas is attached, both give the identity.
		/// </summary>
		static object CoerceNonScaledTransform(DependencyObject d, object value)
		{
			if (d is ImageOverlay overlay)
			{
				if (overlay.AutoScaleContent == AutoScaleContent.Off)
					return Transform.Identity;
				var zoom = overlay.ActualZoomFactor;
				return double.IsNaN(zoom)
					? Transform.Identity
					: (Transform)new ScaleTransform(zoom, zoom).Inverse;
			}

			return value;
		}

		/// <summary>
		/// Denotes the transform that is the inverse of the transformation applied to the content according to the <code>AutoScaleContent</code> setting.
		/// This property is useful when rendering a visual where the shape should not change as a result of the AutoScaleContent property value, 
		/// such as a circle marking with constant radius.
		/// </summary>
		public Transform NonScaledTransform
		{
			get { return (Transform)GetValue(NonScaledTransformProperty); }
			private set { SetValue(NonScaledTransformKey, value); }
		}

		/// <summary>
		/// A Dependency property denoting the transform that represents the transformation applied to the content according to the <code>AutoScaleContent</code> setting.
		/// This property is useful when rendering a visual where the shape should not change as a result of the AutoScaleContent property value, 
		/// such as a circle marking with constant radius.
		/// </summary>
		public static readonly DependencyProperty ScaledTransformProperty;

		private static readonly DependencyPropertyKey ScaledTransformKey
			= DependencyProperty.RegisterReadOnly(nameof(ScaledTransform), typeof(Transform), typeof(ImageOverlay),
				new PropertyMetadata(Transform.Identity, null, CoerceScaledTransform));

		/// <summary>
		/// Returns a uniform scale by the zoom factor, for example 2 for zoom 2. Off or a NaN zoom
		/// gives the identity.
		/// </summary>
		static object CoerceScaledTransform(DependencyObject d, object value)
		{
			if (d is ImageOverlay overlay)
			{
				if (overlay.AutoScaleContent == AutoScaleContent.Off)
					return Transform.Identity;
				var zoom = overlay.ActualZoomFactor;
				return double.IsNaN(zoom)
					? Transform.Identity
					: new ScaleTransform(zoom, zoom);
			}

			return value;
		}

		/// <summary>
		/// Denotes the transform that represents the transformation applied to the content according to the <code>AutoScaleContent</code> setting.
		/// This property is useful when rendering a visual where the shape should not change as a result of the AutoScaleContent property value, 
		/// such as a circle marking with constant radius.
		/// </summary>
		public Transform ScaledTransform
		{
			get { return (Transform)GetValue(ScaledTransformProperty); }
			private set { SetValue(ScaledTransformKey, value); }
		}

		const double StandardLineWidthDefault = 1.0;

		/// <summary>
		/// A dependency property denoting the width of stroke that would be attained if StronkWidth is set to a value of 1. 
		/// This value affects the actual line width as well as the marker size of line end markers. 
		/// </summary>
		public static readonly DependencyProperty StandardLineWidthProperty
			= DependencyProperty.Register(
				nameof(StandardLineWidth),
				typeof(double), typeof(ImageOverlay),
				new PropertyMetadata(StandardLineWidthDefault, OnStandardLineWidthChanged));

		/// <summary>
		/// Denotes the width of stroke that would be attained if StronkWidth is set to a value of 1. 
		/// This value affects the actual line width as well as the marker size of line end markers. 
		/// </summary>
		public double StandardLineWidth
		{
			get { return (double)GetValue(StandardLineWidthProperty); }
			set { SetValue(StandardLineWidthProperty, value); }
		}

		/// <summary>
		/// Line width in image pixels that becomes StandardLineWidth again when multiplied by the
		/// zoom. Width 1 at zoom 4 gives 0.25, and 0.25 × 4 = 1. While no canvas is attached the
		/// inverse zoom is NaN, so the result is NaN too.
		/// </summary>
		private static void OnStandardLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is ImageOverlay overlay)) return;
			overlay.EffectiveLineWidth = overlay.StandardLineWidth * overlay.InverseActualZoomFactor;
		}

		#region EffectiveLineWidth property

		/// <summary>
		/// A dependency property denoting the actual with of the stroke as currently used for rendering.
		/// </summary>
		public double EffectiveLineWidth
		{
			get { return (double)GetValue(EffectiveLineWidthProperty); }
			protected set { SetValue(EffectiveLineWidthPropertyKey, value); }
		}

		const double EffectiveLineWidthDefault = 0.0;

		/// <summary>
		/// A dependency property key used to register the property EffectiveLineWidthProperty.
		/// </summary>
		protected static readonly DependencyPropertyKey EffectiveLineWidthPropertyKey
			= DependencyProperty.RegisterReadOnly(
				nameof(EffectiveLineWidth),
				typeof(double), typeof(ImageOverlay),
				new PropertyMetadata(EffectiveLineWidthDefault));

		/// <summary>
		/// A dependency property denoting the actual with of the stroke as currently used for rendering.
		/// </summary>
		public static readonly DependencyProperty EffectiveLineWidthProperty = EffectiveLineWidthPropertyKey.DependencyProperty;

		#endregion EffectiveLineWidth property


		/// <summary>
		/// OnActualZoomFactorChanged event handler.
		/// </summary>
		/// <param name="d">The source object.</param>
		/// <param name="e">The event data.</param>
		protected static new void OnActualZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The base handler must run first. It updates InverseActualZoomFactor, which the line
			// width recomputation below reads.
			OverlayBase.OnActualZoomFactorChanged(d, e);
			d.CoerceValue(ScaledTransformProperty);
			d.CoerceValue(NonScaledTransformProperty);
			OnStandardLineWidthChanged(d, e);
		}


		#region Pixel coordinate coercion

		/// <summary>
		/// CoerceValue callback used to round the coordinates down to the nearest integer value in Pixel coordinate mode.
		/// </summary>
		/// <param name="d">The source object.</param>
		/// <param name="baseValue">The value to coerce.</param>
		/// <returns>Base value rounded (floored) if the Coordinates mode is Pixel, otherwise the coerced base value unchanged.</returns>
		protected static object CoerceCoordinate(DependencyObject d, object baseValue)
		{
			// Floors, not rounds: 3.7 becomes 3 and -0.5 becomes -1. NaN passes through as NaN, so
			// unset coordinates stay unset. Also applied to width and height.
			if (d is ImageOverlay overlay && overlay.Coordinates == CoordinateMode.Pixel)
				return Math.Floor((double)baseValue);

			return baseValue;	// else unchanged
		}

		#endregion Pixel coordinate coercion
		#endregion Dependency properties


		#region ImageSourceChanged event

		/// <summary>
		/// Re-raised with this overlay as sender whenever the attached DisplayCanvas raises its
		/// ImageSourceChangedEvent.
		/// </summary>
		public event EventHandler<ImageSourceChangedEventArgs> ImageSourceChanged;

		private void DisplayCanvas_ImageSourceChanged(object sender, ImageSourceChangedEventArgs e)
		{
			ImageSourceChanged?.Invoke(this, e);
		}

		#endregion

		/// <summary>
		/// Class constructor. Performs type-dependent metadata overrides, corrects the behavior of inherited dependency properties
		/// and adds property change handlers.
		/// </summary>
		static ImageOverlay()
		{
			// Assigned here rather than in an initializer because these fields are declared above
			// their keys and static initializers run in textual order, so the keys would still be
			// null.
			NonScaledTransformProperty = NonScaledTransformKey.DependencyProperty;
			ScaledTransformProperty = ScaledTransformKey.DependencyProperty;

			// The coerce callback returns UnsetValue, which rejects every new value, so LengthUnit
			// stays at its ImagePixel default for this type.
			OverlayBase.LengthUnitProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(LengthUnit.ImagePixel,
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					null,
					CoerceLengthUnit));

			// ActualZoomFactor is read-only, so its metadata can only be overridden through the
			// key. The overriding handler recomputes the transforms and the line width.
			ActualZoomFactorKey.OverrideMetadata(
				typeof(ImageOverlay),
				new PropertyMetadata(double.NaN, OnActualZoomFactorChanged));

			// A null change callback here does not drop the OverlayBase handler, because WPF
			// merges this metadata with the base. Edges and size stay coupled and only
			// CoerceCoordinate is added. The same holds for the seven overrides below.
			LeftProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			TopProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			RightProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			BottomProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			OverlayXProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			OverlayYProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			OverlayWidthProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));

			OverlayHeightProperty.OverrideMetadata(
				typeof(ImageOverlay),
				new FrameworkPropertyMetadata(double.NaN,
					null,
					CoerceCoordinate));
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public ImageOverlay()
		{
			// The transforms are never set, only coerced, and their default is not coerced on its
			// own. Coercing on Loaded makes them match the current zoom and AutoScaleContent.
			// handledEventsToo is true so a handler that marks Loaded handled does not skip this.
			AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
			{
				CoerceValue(NonScaledTransformProperty);
				CoerceValue(ScaledTransformProperty);
			}), true);

			// One delegate instance is used for both AddHandler and RemoveHandler, so the handler
			// added to a canvas is the one later removed from it.
			var imageSourceChangedHandler = new EventHandler<ImageSourceChangedEventArgs>(DisplayCanvas_ImageSourceChanged);
			ParentDisplayCanvasChanged += (o, e) =>
			{
				e.OldValue?.RemoveHandler(DisplayCanvas.ImageSourceChangedEvent, imageSourceChangedHandler);
				// Listens with handledEventsToo so the overlay still reports image changes that
				// another handler marked as handled.
				e.NewValue?.AddHandler(DisplayCanvas.ImageSourceChangedEvent, imageSourceChangedHandler, true);
			};
		}

	}
	#endregion
}
