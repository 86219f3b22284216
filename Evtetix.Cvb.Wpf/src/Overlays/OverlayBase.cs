using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
	/// <summary>
	/// Base class for overlay items which are placed on itop of an DisplayCanvas control.
	/// </summary>
	public abstract class OverlayBase : ContentControl
	{
		#region Dependency properties

		#region ActualZoomFactor property

		/// <summary>
		/// Dependency property: The actual value of the zoom factor in use.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double ActualZoomFactor
		{
			get { return (double)GetValue(ActualZoomFactorProperty); }
			private set { SetValue(ActualZoomFactorKey, value); }
		}

		/// <summary>
		/// NaN means no DisplayCanvas is attached. OnParentDisplayCanvasChanged resets it to NaN on
		/// detach.
		/// </summary>
		const double ActualZoomFactorDefault = double.NaN;

		/// <summary>
		/// A dependency property key used to register the ActualZoomFactorProperty.
		/// </summary>
		protected static readonly DependencyPropertyKey ActualZoomFactorKey
			= DependencyProperty.RegisterReadOnly(nameof(ActualZoomFactor),
				typeof(double), typeof(OverlayBase),
				new PropertyMetadata(ActualZoomFactorDefault, OnActualZoomFactorChanged));

		/// <summary>
		/// A dependency property representing the actual value of the zoom factor in use.
		/// </summary>
		public static readonly DependencyProperty ActualZoomFactorProperty = ActualZoomFactorKey.DependencyProperty;

		#endregion ActualZoomFactor property

		#region InverseActualZoomFactor property

		/// <summary>
		/// Dependency property: The inverse of the actual value of the zoom factor in use which is ActualZoomFactor.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double InverseActualZoomFactor
		{
			get { return (double)GetValue(InverseActualZoomFactorProperty); }
			protected set { SetValue(InverseActualZoomFactorPropertyKey, value); }
		}

		/// <summary>
		/// NaN both while unattached and for a zoom of 0, where 1/zoom would be infinite.
		/// </summary>
		const double InverseActualZoomFactorDefault = double.NaN;

		/// <summary>
		/// A dependency property key used to register the InverseActualZoomFactorProperty.
		/// </summary>
		protected static readonly DependencyPropertyKey InverseActualZoomFactorPropertyKey
			= DependencyProperty.RegisterReadOnly(
				nameof(InverseActualZoomFactor),
				typeof(double), typeof(OverlayBase),
				new PropertyMetadata(InverseActualZoomFactorDefault));

		/// <summary>
		/// A dependency property representing the inverse of the actual value of the zoom factor in use which is ActualZoomFactor.
		/// </summary>
		public static readonly DependencyProperty InverseActualZoomFactorProperty = InverseActualZoomFactorPropertyKey.DependencyProperty;

		#endregion InverseActualZoomFactor property

		#region OverlayHeight dependency property

		/// <summary>
		/// Dependency property: The height of the actual overlay in the same coordinates as used by <code>OverlayY</code>
		/// This is a two-way propagated property with Bottom dependency property. Changing one of <code>OverlayHeight</code> or 
		/// <code>Bottom</code> changes the other as well.
		/// </summary>
		public double OverlayHeight
		{
			get { return (double)GetValue(OverlayHeightProperty); }
			set { SetValue(OverlayHeightProperty, value); }
		}

		/// <summary>
		/// A dependency property representing the height of the actual overlay in the same coordinates as used by <code>OverlayY</code>
		/// This is a two-way propagated property with Bottom dependency property. Changing one of <code>OverlayHeight</code> or 
		/// <code>Bottom</code> changes the other as well.
		/// </summary>
		public static readonly DependencyProperty OverlayHeightProperty
			= DependencyProperty.Register("OverlayHeight",
				typeof(double), typeof(OverlayBase),
				new FrameworkPropertyMetadata(double.NaN,
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					OnOverlayHeightChanged)
				{ BindsTwoWayByDefault = true });

		/// <summary>
		/// Edges and size form one group: Left/Top/Right/Bottom and OverlayX/Y/Width/Height. Each
		/// handler sets the flag, writes its partners and clears the flag in finally. The partner
		/// handlers then return at once instead of writing back and looping. Here Top is kept and a
		/// new height moves Bottom: Top 10 with height 5 gives Bottom 15.
		/// </summary>
		static void OnOverlayHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				// A NaN Top makes Bottom NaN regardless of the height.
				overlay.Bottom = overlay.Top + (double)e.NewValue;
			}
			finally { overlay._propertySetInProgress = false; }
		}

		#endregion OverlayHeight dependency property

		#region OverlayWidth dependency property

		/// <summary>
		/// Dependency property: The width of the actual overlay in the same coordinates as used by <code>OverlayX</code>
		/// This is a two-way propagated property with Right dependency property. Changing one of <code>OverlayWidth</code> or 
		/// <code>Right</code> changes the other as well.
		/// </summary>
		public double OverlayWidth
		{
			get { return (double)GetValue(OverlayWidthProperty); }
			set { SetValue(OverlayWidthProperty, value); }
		}

		/// <summary>
		/// A dependency property representing the width of the actual overlay in the same coordinates as used by <code>OverlayX</code>
		/// This is a two-way propagated property with Right dependency property. Changing one of <code>OverlayWidth</code> or 
		/// <code>Right</code> changes the other as well.
		/// </summary>
		public static readonly DependencyProperty OverlayWidthProperty
			= DependencyProperty.Register("OverlayWidth",
				typeof(double), typeof(OverlayBase),
				new FrameworkPropertyMetadata(double.NaN,
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					OnOverlayWidthChanged)
				{ BindsTwoWayByDefault = true });

		/// <summary>
		/// Keeps Left, so a new width moves Right: Left 10 with width 5 gives Right 15.
		/// </summary>
		static void OnOverlayWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				overlay.Right = overlay.Left + (double)e.NewValue;
			}
			finally { overlay._propertySetInProgress = false; }
		}

		#endregion OverlayWidth dependency property

		#region OverlayX dependency property

		/// <summary>
		/// Dependency property: The x-coordinate of the position of the actual overlay in the coordinates given by <code>PixelCoordinateSystem</code>.
		/// This is a two-way propagated property with Left dependency property. Changing one of <code>OverlayX</code> or <code>Left</code> changes the other as well.
		/// </summary>
		public double OverlayX
		{
			get { return (double)GetValue(OverlayXProperty); }
			set { SetValue(OverlayXProperty, value); }
		}

		/// <summary>
		/// A dependency property representing the x-coordinate of the position of the actual overlay in the coordinates given by <code>PixelCoordinateSystem</code>.
		/// This is a two-way propagated property with Left dependency property. Changing one of <code>OverlayX</code> or <code>Left</code> changes the other as well.
		/// </summary>
		public static readonly DependencyProperty OverlayXProperty
			= DependencyProperty.Register("OverlayX",
				typeof(double), typeof(OverlayBase),
				new FrameworkPropertyMetadata(double.NaN,
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					OnOverlayXChanged)
				{ BindsTwoWayByDefault = true });

		/// <summary>
		/// Moving X keeps the width and shifts both edges. X from 10 to 20 with width 5 gives Left
		/// 20 and Right 25.
		/// </summary>
		static void OnOverlayXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				var newValue = (double)e.NewValue;
				// Read before the edges are written. With the flag set, neither edge write alters
				// OverlayWidth.
				var width = overlay.OverlayWidth;
				overlay.Left = newValue;
				overlay.Right = newValue + width;
			}
			finally
			{
				overlay._propertySetInProgress = false;
			}
		}

		#endregion OverlayX dependency property

		#region OverlayY dependency property

		/// <summary>
		/// An overlay dependency property representing the y-coordinate of the position of the actual overlay in the coordinates given by <code>PixelCoordinateSystem</code>.
		/// This is a two-way propagated property with Top dependency property. Changing one of <code>OverlayY</code> or <code>Top</code> changes the other as well.
		/// </summary>
		public double OverlayY
		{
			get { return (double)GetValue(OverlayYProperty); }
			set { SetValue(OverlayYProperty, value); }
		}

		/// <summary>
		/// A dependency property representing the y-coordinate of the position of the actual overlay in the coordinates given by <code>PixelCoordinateSystem</code>.
		/// This is a two-way propagated property with Top dependency property. Changing one of <code>OverlayY</code> or <code>Top</code> changes the other as well.
		/// </summary>
		public static readonly DependencyProperty OverlayYProperty
			= DependencyProperty.Register("OverlayY",
				typeof(double), typeof(OverlayBase),
				new FrameworkPropertyMetadata(double.NaN,
					FrameworkPropertyMetadataOptions.AffectsParentArrange,
					OnOverlayYChanged)
				{ BindsTwoWayByDefault = true });

		/// <summary>
		/// Same as OverlayX on the vertical axis. Y from 10 to 20 with height 5 gives Top 20 and
		/// Bottom 25.
		/// </summary>
		static void OnOverlayYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				var newValue = (double)e.NewValue;
				var height = overlay.OverlayHeight;
				overlay.Top = newValue;
				overlay.Bottom = newValue + height;
			}
			finally
			{
				overlay._propertySetInProgress = false;
			}
		}

		#endregion OverlayY dependency property

		#region ParentDisplayCanvas property

		/// <summary>
		/// An attached Dependency property denoting the DisplayCanvas this overlay element is placed on.
		/// </summary>
		public DisplayCanvas ParentDisplayCanvas
		{
			get { return (DisplayCanvas)GetValue(ParentDisplayCanvasProperty); }
			internal set { SetValue(ParentDisplayCanvasKey, value); }
		}

		static void OnParentDisplayCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as OverlayBase)?.OnParentDisplayCanvasChanged(e.OldValue as DisplayCanvas, e.NewValue as DisplayCanvas);
		}

		/// <summary>
		/// A read only dependency property key used to register the ParentDisplayCanvasProperty dependency property.
		/// </summary>
		private static readonly DependencyPropertyKey ParentDisplayCanvasKey
			= DependencyProperty.RegisterAttachedReadOnly("ParentDisplayCanvas",
				typeof(DisplayCanvas), typeof(OverlayBase),
				new PropertyMetadata(null, OnParentDisplayCanvasChanged));

		/// <summary>
		/// An attached Dependency property denoting the DisplayCanvas this overlay element is placed on.
		/// </summary>
		public static readonly DependencyProperty ParentDisplayCanvasProperty = ParentDisplayCanvasKey.DependencyProperty;

		/// <summary>
		/// The event is raised when the DisplayCanvas this overlay element is placed on changes.
		/// </summary>
		public event EventHandler<PropertyValueChangedEventArgs<DisplayCanvas>> ParentDisplayCanvasChanged;

		#endregion ParentDisplayCanvas property

		#region Overridden dependency properties

		/// <summary>
		/// Overrides the Bottom property of the DisplayCanvas class and sets the FrameworkPropertyMetadataOptions to 
		/// FrameworkPropertyMetadataOptions.AffectsParentArrange.
		/// </summary>
		public static readonly DependencyProperty BottomProperty;


		/// <summary>
		/// Keeps Top and derives the height: Bottom 15 with Top 10 gives 5. There is no clamping,
		/// so a Bottom above Top yields a negative height.
		/// </summary>
		static void OnBottomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				overlay.OverlayHeight  = (double)e.NewValue - overlay.Top;
			}
			finally { overlay._propertySetInProgress = false; }
		}

		/// <summary>
		/// Y-Coordinate of bottom/lower boundary of the overlay. Set to <code>double.NaN</code>, for no boundary.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double Bottom
		{
			get { return (double)GetValue(BottomProperty); }
			set { SetValue(BottomProperty, value); }
		}

		/// <summary>
		/// Overrides the Left property of the DisplayCanvas class and sets the FrameworkPropertyMetadataOptions to 
		/// FrameworkPropertyMetadataOptions.AffectsParentArrange.
		/// </summary>
		public static readonly DependencyProperty LeftProperty;

		/// <summary>
		/// Moving Left keeps Right fixed, unlike OverlayX, which keeps the width. Left from 10 to
		/// 12 with Right 25 gives OverlayX 12 and width 13.
		/// </summary>
		static void OnLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				var left  = (double)e.NewValue;
				var width = overlay.Right - left;
				overlay.OverlayX = left;
				overlay.OverlayWidth = width;
			}
			finally { overlay._propertySetInProgress = false; }
		}
		/// <summary>
		/// X-Coordinate of left image boundary of the overlay. Set to <code>double.NaN</code>, for no boundary.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double Left
		{
			get { return (double)GetValue(LeftProperty); }
			set { SetValue(LeftProperty, value); }
		}

		/// <summary>
		/// Overrides the LengthUnit property of the DisplayCanvas class and sets the FrameworkPropertyMetadataOptions to
		/// FrameworkPropertyMetadataOptions.AffectsParentArrange.
		/// </summary>
		public static readonly DependencyProperty LengthUnitProperty;

		/// <summary>
		/// Returning UnsetValue rejects the requested value, so the property keeps what it had,
		/// which for ImageOverlay is its ImagePixel default. The arguments are ignored.
		/// </summary>
		internal static object CoerceLengthUnit(DependencyObject d, object value)
		{
			return DependencyProperty.UnsetValue;
		}

		/// <summary>
		/// A dependency property denoting the unit of measurement used for specifying lengths, positions, etc.
		/// Property provides a read-only value, always equal to <see cref="DisplayCanvas.LengthUnit.ImagePixel"/>
		/// </summary>
		[TypeConverter(typeof(EnumConverter))]
		public LengthUnit LengthUnit
		{
			get { return (LengthUnit)GetValue(LengthUnitProperty); }
			private set { SetValue(LengthUnitProperty, value); }
		}

		/// <summary>
		/// Overrides the Right property of the DisplayCanvas class and sets the FrameworkPropertyMetadataOptions to 
		/// FrameworkPropertyMetadataOptions.AffectsParentArrange.
		/// </summary>
		public static readonly DependencyProperty RightProperty;


		/// <summary>
		/// Keeps Left and derives the width: Right 25 with Left 10 gives 15. A Right left of Left
		/// gives a negative width.
		/// </summary>
		static void OnRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				overlay.OverlayWidth = (double)e.NewValue - overlay.Left; 
			}
			finally { overlay._propertySetInProgress = false; }
		}

		/// <summary>
		/// X-Coordinate of right image boundary of the overlay. Set to <code>double.NaN</code>, for no boundary.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double Right
		{
			get { return (double)GetValue(RightProperty); }
			set { SetValue(RightProperty, value); }
		}

		/// <summary>
		/// Overrides the Top style property of the DisplayCanvas class and sets the FrameworkPropertyMetadataOptions to 
		/// FrameworkPropertyMetadataOptions.AffectsParentArrange.
		/// </summary>
		public static readonly DependencyProperty TopProperty;


		/// <summary>
		/// Moving Top keeps Bottom fixed, so the height changes. Top from 10 to 12 with Bottom 25
		/// gives OverlayY 12 and height 13.
		/// </summary>
		static void OnTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay) || overlay._propertySetInProgress) return;
			overlay._propertySetInProgress = true;
			try
			{
				var top = (double)e.NewValue;

				overlay.OverlayY = top;
				overlay.OverlayHeight = overlay.Bottom - top;
			}
			finally { overlay._propertySetInProgress = false; }
		}

		/// <summary>
		/// Y-Coordinate of top image boundary of the overlay. Set to <code>double.NaN</code>, for no boundary.
		/// </summary>
		[TypeConverter(typeof(LengthConverter))]
		public double Top
		{
			get { return (double)GetValue(TopProperty); }
			set { SetValue(TopProperty, value); }
		}

		#endregion Overridden dependency properties

		#endregion Dependency properties

		#region Private fields

		/// <summary>
		/// Flag denoting whether it is prohibited to change the value of any of the properties Bottom, Left, Right, Top, OverlayX, OverlayY, OverlayWidth, OverlayHeight.
		/// The values of the properties are changed as a consequence of another property value being changed, to prevent eternal loop, property changes are stopped
		/// when this flag is set. 
		/// </summary>
		private bool _propertySetInProgress;

		#endregion Private fields

		#region Private fields

		/// <summary>
		/// Created once per instance so RemoveHandler on the old canvas receives the same delegate
		/// that AddHandler registered.
		/// </summary>
		private readonly Delegate _actualZoomFactorChangedHandler;

		#endregion Private fields

		/// <summary>
		/// OnParentDisplayCanvasChanged event handler.
		/// </summary>
		/// <param name="oldCanvas">Previous DisplayCanvas element instance.</param>
		/// <param name="newCanvas">New DisplayCanvas element instance.</param>
		protected virtual void OnParentDisplayCanvasChanged(DisplayCanvas oldCanvas, DisplayCanvas newCanvas)
		{
			// On detach the zoom falls back to NaN, which also makes InverseActualZoomFactor NaN.
			if (oldCanvas != null)
			{
				oldCanvas.RemoveHandler(DisplayCanvas.ActualZoomFactorChangedEvent, _actualZoomFactorChangedHandler);
				ActualZoomFactor = double.NaN;
			}

			if (newCanvas != null)
			{
				// Copied now so the overlay has the canvas zoom before any change event arrives.
				ActualZoomFactor = newCanvas.ActualZoomFactor;

				// handledEventsToo is true, so zoom changes still reach the overlay when another
				// handler marked the event handled.
				newCanvas.AddHandler(DisplayCanvas.ActualZoomFactorChangedEvent, _actualZoomFactorChangedHandler, true);
				// The Unloaded handler clears ParentDisplayCanvas, which re-enters this method
				// with a null newCanvas and detaches from the canvas.
				AddHandler(UnloadedEvent, _unloadedEventDelegate, true);
			}
			// Raised last, after the zoom handlers are moved, so subscribers see the new canvas
			// with its zoom already applied.
			ParentDisplayCanvasChanged?.Invoke(this, new PropertyValueChangedEventArgs<DisplayCanvas>(oldCanvas, newCanvas));
		}

		/// <summary>
		/// The event is raised when the ActualZoomFactor of the DisplayCanvas this overlay element is placed on changes.
		/// </summary>
		public event EventHandler<DisplayZoomEventArgs> ActualZoomFactorChanged;

		private void DisplayCanvas_ActualZoomFactorChanged(object sender, DisplayZoomEventArgs e)
		{
			// Set before raising the event. The change callback runs inside this assignment, so
			// subscribers read the new zoom and its inverse.
			ActualZoomFactor = e.ZoomFactor;
			ActualZoomFactorChanged?.Invoke(this, e);
		}

		#region event handlers

		/// <summary>
		/// OnActualZoomFactorChanged event handler.
		/// </summary>
		/// <param name="d">The sender object.</param>
		/// <param name="e">The event data.</param>
		protected static void OnActualZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (!(d is OverlayBase overlay)) return;
			var zoom = (double)e.NewValue;
			// Zoom 4 gives 0.25. Zoom 0 gives NaN instead of infinity, and a NaN zoom gives NaN
			// through the division.
			if (zoom != 0)
				overlay.InverseActualZoomFactor = 1 / zoom;
			else
				overlay.InverseActualZoomFactor = InverseActualZoomFactorDefault;							
		}
		#endregion event handlers

		/// <summary>
		/// Class constructor. Performs type-dependent metadata overrides.
		/// </summary>
		static OverlayBase()
		{
			// Content stretches to fill the area set by the edges unless a style or local value
			// overrides it.
			Control.HorizontalContentAlignmentProperty.OverrideMetadata(typeof(OverlayBase),
				new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
			Control.VerticalContentAlignmentProperty.OverrideMetadata(typeof(OverlayBase),
				new FrameworkPropertyMetadata(VerticalAlignment.Stretch));


			#region Override the Bottom dependency property

			// AddOwner reuses the DisplayCanvas property rather than registering a new one. The
			// metadata adds the coupling handler, parent re-arrange on change and two-way binding
			// by default.
			BottomProperty
				= DisplayCanvas.BottomProperty.AddOwner(
					typeof(OverlayBase),
					new FrameworkPropertyMetadata(double.NaN,
						FrameworkPropertyMetadataOptions.AffectsParentArrange,
						OnBottomChanged)
					{ BindsTwoWayByDefault = true });

			#endregion Override the Bottom dependency property


			#region Override the Left dependency property

			LeftProperty
				= DisplayCanvas.LeftProperty.AddOwner(
					typeof(OverlayBase),
					new FrameworkPropertyMetadata(double.NaN,
						FrameworkPropertyMetadataOptions.AffectsParentArrange,
						OnLeftChanged)
					{ BindsTwoWayByDefault = true });
			#endregion Override the Left dependency property


			#region Override the LengthUnit dependency property

			// Added without metadata, so the DisplayCanvas defaults apply here, and ImageOverlay
			// overrides them.
			LengthUnitProperty
				= DisplayCanvas.LengthUnitProperty.AddOwner(typeof(OverlayBase));

			#endregion Override the LengthUnit dependency property


			#region Override the Right dependency property

			RightProperty
				= DisplayCanvas.RightProperty.AddOwner(
					typeof(OverlayBase),
					new FrameworkPropertyMetadata(double.NaN,
						FrameworkPropertyMetadataOptions.AffectsParentArrange,
						OnRightChanged)
					{ BindsTwoWayByDefault = true });

			#endregion Override the Right dependency property


			#region Override the Top dependency property

			TopProperty
				= DisplayCanvas.TopProperty.AddOwner(
					typeof(OverlayBase),
					new FrameworkPropertyMetadata(double.NaN,
						FrameworkPropertyMetadataOptions.AffectsParentArrange,
						OnTopChanged)
					{ BindsTwoWayByDefault = true });

			#endregion Override the Top dependency property
		}

		/// <summary>
		/// Class constructor. Creates the handler for the ActualZoomFactorChanged event of the DisplayCanvas and the handler
		/// for the UnloadedEvent, which detaches this overlay from its DisplayCanvas.
		/// </summary>
		public OverlayBase()
		{
			_actualZoomFactorChangedHandler = new EventHandler<DisplayZoomEventArgs>(DisplayCanvas_ActualZoomFactorChanged);

			// Detaches on Unloaded, then removes itself, and OnParentDisplayCanvasChanged adds it
			// again on the next attach. The lambda reads the field when it runs, so the
			// self-reference is already assigned by then.
			_unloadedEventDelegate = new RoutedEventHandler((sender, e) =>
			{
				ParentDisplayCanvas = null;
				RemoveHandler(UnloadedEvent, _unloadedEventDelegate);
			});
		}

		private readonly Delegate _unloadedEventDelegate;
	}
}
