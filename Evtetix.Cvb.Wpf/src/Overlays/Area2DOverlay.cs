/*
 * Lets the user edit a rectangular image area given by three corners P0, P1 and P2, and derives
 * the fourth corner P3 as P1 + P2 − P0, exposed read-only. Moving P0 shifts the whole area. Moving
 * P1 turns P2 about P0 so that it stays perpendicular to P0→P1 at its old distance, and moving P2
 * does the same to P1. The shared _blockRecursion flag keeps the point writes made by these
 * handlers from re-entering the other handlers. P1Y and P2X start as NaN and are filled from the
 * image size once a display canvas is attached, while the arrow sizes follow the zoom factor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
	/// <summary>
	/// Interaction logic for Area2DOverlay.xaml
	/// </summary>
	public partial class Area2DOverlay : NonClippingImageOverlay
	{
		/// <summary>
		/// Set while a handler or the constructor writes points, so the nested point writes skip
		/// their own change handlers; each handler that sets it clears it before returning.
		/// </summary>
		private bool _blockRecursion;

		#region P0X

		public static readonly DependencyProperty P0XProperty = DependencyProperty.Register
			(
				"P0X",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(0d, OnP0XChanged)
			);

		public double P0X
		{
			get { return (double) GetValue(P0XProperty); }
			set { SetValue(P0XProperty, value); }
		}

		/// <summary>
		/// Shifts the area along with P0: a change from 0 to 10 adds 10 to P1X and P2X, so the
		/// shape is kept. The guard stops those writes from running OnP1Changed or OnP2Changed,
		/// which would turn the other point. P3 is refreshed at the end because only UpdateP3
		/// computes it.
		/// </summary>
		protected static void OnP0XChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			if (ovl._blockRecursion) return;
			ovl._blockRecursion = true;
			var pOld = (double)e.OldValue;
			var delta = (double)e.NewValue - pOld;
			ovl.P1X += delta;
			ovl.P2X += delta;
			ovl.UpdateP3();
			ovl._blockRecursion = false;
		}

		#endregion

		#region P0Y

		public static readonly DependencyProperty P0YProperty = DependencyProperty.Register
			(
				"P0Y",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(0d, OnP0YChanged)
			);

		public double P0Y
		{
			get { return (double) GetValue(P0YProperty); }
			set { SetValue(P0YProperty, value); }
		}

		/// <summary>
		/// Same as OnP0XChanged for Y: P1Y and P2Y move by the same delta as P0Y.
		/// </summary>
		protected static void OnP0YChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			if (ovl._blockRecursion) return;
			ovl._blockRecursion = true;
			var pOld = (double)e.OldValue;
			var delta = (double)e.NewValue - pOld;
			ovl.P1Y += delta;
			ovl.P2Y += delta;
			ovl.UpdateP3();
			ovl._blockRecursion = false;
		}

		#endregion

		#region P1X

		public static readonly DependencyProperty P1XProperty = DependencyProperty.Register
			(
				"P1X",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(0d, OnP1Changed)
			);

		public double P1X
		{
			get { return (double) GetValue(P1XProperty); }
			set { SetValue(P1XProperty, value); }
		}

		/// <summary>
		/// Shared by P1X and P1Y: after P1 moves, P2 is turned to stay perpendicular to P0→P1 (see
		/// UpdateP2).
		/// </summary>
		protected static void OnP1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			if (ovl._blockRecursion) return;
			ovl._blockRecursion = true;
			ovl.UpdateP2();
			ovl._blockRecursion = false;
		}

		#endregion

		#region P1Y

		/// <summary>
		/// NaN marks the value as unset, so OnParentDisplayCanvasChanged can place P1 on the last
		/// image row.
		/// </summary>
		public static readonly DependencyProperty P1YProperty = DependencyProperty.Register
			(
				"P1Y",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(Double.NaN, OnP1Changed)
			);

		public double P1Y
		{
			get { return (double) GetValue(P1YProperty); }
			set { SetValue(P1YProperty, value); }
		}

		#endregion

		#region P2X

		/// <summary>
		/// NaN marks the value as unset; OnParentDisplayCanvasChanged then sets it to the last
		/// image column.
		/// </summary>
		public static readonly DependencyProperty P2XProperty = DependencyProperty.Register
			(
				"P2X",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(Double.NaN, OnP2Changed)
			);

		public double P2X
		{
			get { return (double) GetValue(P2XProperty); }
			set { SetValue(P2XProperty, value); }
		}

		/// <summary>
		/// Shared by P2X and P2Y: after P2 moves, P1 is turned to stay perpendicular to P0→P2 (see
		/// UpdateP1).
		/// </summary>
		protected static void OnP2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			if (ovl._blockRecursion) return;
			ovl._blockRecursion = true;
			ovl.UpdateP1();
			ovl._blockRecursion = false;
		}

		#endregion

		#region P2Y

		public static readonly DependencyProperty P2YProperty = DependencyProperty.Register
			(
				"P2Y",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(0d, OnP2Changed)
			);

		public double P2Y
		{
			get { return (double) GetValue(P2YProperty); }
			set { SetValue(P2YProperty, value); }
		}

		#endregion

		#region P3X

		/// <summary>
		/// The corner opposite P0, written only by UpdateP3 through this protected key.
		/// </summary>
		protected static readonly DependencyPropertyKey P3XPropertyKey = DependencyProperty.RegisterReadOnly
			(
				"P3X",
				typeof (double),
				typeof (OverlayBase),
				new PropertyMetadata(Double.NaN)
			);

		public static readonly DependencyProperty P3XProperty = P3XPropertyKey.DependencyProperty;

		public double P3X
		{
			get { return (double) GetValue(P3XProperty); }
			protected set { SetValue(P3XPropertyKey, value); }
		}

		#endregion

		#region P3Y

		protected static readonly DependencyPropertyKey P3YPropertyKey = DependencyProperty.RegisterReadOnly
			(
				"P3Y",
				typeof (double),
				typeof (OverlayBase),
				new PropertyMetadata(Double.NaN)
			);

		public static readonly DependencyProperty P3YProperty = P3YPropertyKey.DependencyProperty;

		public double P3Y
		{
			get { return (double) GetValue(P3YProperty); }
			protected set { SetValue(P3YPropertyKey, value); }
		}

		#endregion

		#region ArrowWidth

		const double ArrowWidthDefault = 5;

		public static readonly DependencyProperty ArrowWidthProperty = DependencyProperty.Register
			(
				"ArrowWidth",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(ArrowWidthDefault, OnArrowWidthChanged)
			);

		public double ArrowWidth
		{
			get { return (double) GetValue(ArrowWidthProperty); }
			set { SetValue(ArrowWidthProperty, value); }
		}

		/// <summary>
		/// Multiplies by InverseActualZoomFactor: a width of 5 with a factor of 0.5 gives 2.5.
		/// </summary>
		private static void OnArrowWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			ovl.EffectiveArrowWidth = ovl.ArrowWidth * ovl.InverseActualZoomFactor;
		}

		#endregion

		#region ArrowLength

		const double ArrowLengthDefault = 10;

		public static readonly DependencyProperty ArrowLengthProperty = DependencyProperty.Register
			(
				"ArrowLength",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(ArrowLengthDefault, OnArrowLengthChanged)
			);

		public double ArrowLength
		{
			get { return (double) GetValue(ArrowLengthProperty); }
			set { SetValue(ArrowLengthProperty, value); }
		}

		private static void OnArrowLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			ovl.EffectiveArrowLength = ovl.ArrowLength * ovl.InverseActualZoomFactor;
		}

		#endregion

		#region EffectiveArrowWidth

		/// <summary>
		/// Arrow width after zoom scaling. It is kept current by OnArrowWidthChanged and
		/// OnActualZoomFactorChanged, and only this class can set it.
		/// </summary>
		private static readonly DependencyPropertyKey EffectiveArrowWidthPropertyKey = DependencyProperty.RegisterReadOnly
			(
				"EffectiveArrowWidth",
				typeof (double),
				typeof (Area2DOverlay),
				new FrameworkPropertyMetadata(0d)
			);

		protected static readonly DependencyProperty EffectiveArrowWidthProperty = EffectiveArrowWidthPropertyKey.DependencyProperty;

		protected double EffectiveArrowWidth
		{
			get { return (double) GetValue(EffectiveArrowWidthProperty); }
			private set { SetValue(EffectiveArrowWidthPropertyKey, value); }
		}

		#endregion

		#region EffectiveArrowLength

		private static readonly DependencyPropertyKey EffectiveArrowLengthPropertyKey = DependencyProperty.RegisterReadOnly
			(
				"EffectiveArrowLength",
				typeof (double),
				typeof (Area2DOverlay),
				new FrameworkPropertyMetadata(0d)
			);

		protected static readonly DependencyProperty EffectiveArrowLengthProperty = EffectiveArrowLengthPropertyKey.DependencyProperty;

		protected double EffectiveArrowLength
		{
			get { return (double) GetValue(EffectiveArrowLengthProperty); }
			private set { SetValue(EffectiveArrowLengthPropertyKey, value); }
		}

		#endregion

		#region Stroke

		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register
			(
				"Stroke",
				typeof (Brush),
				typeof (Area2DOverlay),
				new PropertyMetadata(null)
			);

		public Brush Stroke
		{
			get { return (Brush) GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		#endregion

		#region StrokeThickness

		const double StrokeThicknessDefault = 1;

		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register
			(
				"StrokeThickness",
				typeof (double),
				typeof (Area2DOverlay),
				new PropertyMetadata(StrokeThicknessDefault)
			);

		public double StrokeThickness
		{
			get { return (double) GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		#endregion

		/// <summary>
		/// The coerce callback ignores the requested value, so PixelCoordinateSystem is always
		/// LeftTop. The zoom metadata is replaced so that zoom changes also rescale the arrows.
		/// </summary>
		static Area2DOverlay()
		{
			ImageOverlay.PixelCoordinateSystemProperty.OverrideMetadata
				(
					typeof (Area2DOverlay), 
					new FrameworkPropertyMetadata(PixelCoordinateSystem.LeftTop, null, CoercePixelCoordinateSystem)
				);
			ActualZoomFactorKey.OverrideMetadata
				(
					typeof(Area2DOverlay), 
					new PropertyMetadata(Double.NaN, OnActualZoomFactorChanged)
				);
		}

		public Area2DOverlay()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Takes the three corners as given, with the handlers suppressed, so they are not turned
		/// into a rectangle. If the cross product of P0→P1 and P0→P2 is positive, P1 and P2 are
		/// swapped: for P0=(0,0), P1=(10,0), P2=(0,5) the cross product is 10·5 − 0·0 = 50, so P1
		/// becomes (0,5) and P2 becomes (10,0).
		/// </summary>
		public Area2DOverlay(Point p0, Point p1, Point p2)
			: this()
		{
			_blockRecursion = true;
			var v1 = p1 - p0;
			var v2 = p2 - p0;
			if (v1.X*v2.Y - v1.Y*v2.X > 0)
			{
				var tmp = p2;
				p2 = p1;
				p1 = tmp;
			}
			P0X = p0.X;
			P0Y = p0.Y;
			P1X = p1.X;
			P1Y = p1.Y;
			P2X = p2.X;
			P2Y = p2.Y;
			_blockRecursion = false;
		}

		private static object CoercePixelCoordinateSystem(DependencyObject d, object v)
		{
			return PixelCoordinateSystem.LeftTop;
		}

		/// <summary>
		/// For a 640×480 image with P0 at (0,0), P1 becomes (0,479), P2 becomes (639,0) and P3
		/// becomes (639,479). Setting P1Y runs UpdateP2 while P2X is still NaN, which
		/// ForceRectangle leaves as it is; setting P2X then runs UpdateP1, which writes P1 back
		/// unchanged.
		/// </summary>
		protected override void OnParentDisplayCanvasChanged(DisplayCanvas oldCanvas, DisplayCanvas newCanvas)
		{
			if (newCanvas != null && newCanvas.ImageSource != null)
			{
				if (Double.IsNaN(P1Y))
					P1Y = newCanvas.ImageSource.PixelHeight - 1;
				if (Double.IsNaN(P2X))
					P2X = newCanvas.ImageSource.PixelWidth - 1;
				UpdateP3();
			}
			base.OnParentDisplayCanvasChanged(oldCanvas, newCanvas);
		}

		/// <summary>
		/// Runs the inherited zoom handler first, then rescales both arrow sizes by
		/// InverseActualZoomFactor.
		/// </summary>
		protected static void OnActualZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImageOverlay.OnActualZoomFactorChanged(d, e);
			var ovl = d as Area2DOverlay;
			if (ovl == null) return;
			ovl.EffectiveArrowWidth = ovl.ArrowWidth * ovl.InverseActualZoomFactor;
			ovl.EffectiveArrowLength = ovl.ArrowLength * ovl.InverseActualZoomFactor;
		}

		/// <summary>
		/// Gets a new <see cref="Area2D"/> object created with the points defined by this overlay
		/// </summary>
		public Area2D Selection
		{
			// P3 is not passed because it follows from the three points.
			get { return new Area2D(P0X, P0Y, P1X, P1Y, P2X, P2Y); }
		}

		/// <summary>
		/// Keeps P1 and sets P0→P2 to P0→P1 turned a quarter turn at P2's old length. With
		/// P0=(0,0), P2=(5,0) and P1 moved to (10,0), the offset becomes (0,−5), so P2=(0,−5) and
		/// P3=(10,−5).
		/// </summary>
		private void UpdateP2()
		{
			var dX1 = P1X - P0X;
			var dY1 = P1Y - P0Y;
			var dX2 = P2X - P0X;
			var dY2 = P2Y - P0Y;
			ForceRectangle(dX1, dY1, ref dX2, ref dY2);
			P2X = P0X + dX2;
			P2Y = P0Y + dY2;
			UpdateP3();
		}

		/// <summary>
		/// Mirrors UpdateP2 with the roles swapped, but subtracts the turned vector from P0 so that
		/// the two points keep the same orientation. With P1=(0,10) and P2 moved to (0,−5), P1
		/// becomes (10,0).
		/// </summary>
		private void UpdateP1()
		{
			var dX1 = P2X - P0X;
			var dY1 = P2Y - P0Y;
			var dX2 = P1X - P0X;
			var dY2 = P1Y - P0Y;
			ForceRectangle(dX1, dY1, ref dX2, ref dY2);
			P1X = P0X - dX2;
			P1Y = P0Y - dY2;
			UpdateP3();
		}

		private void UpdateP3()
		{
			P3X = P1X + P2X - P0X;
			P3Y = P1Y + P2Y - P0Y;
		}

		/// <summary>
		/// Replaces (dX2,dY2) with (dY1,−dX1) scaled to the length of the old (dX2,dY2). A NaN
		/// length from an unset point, or a zero-length first vector, leaves it unchanged, which
		/// also avoids dividing by zero.
		/// </summary>
		private void ForceRectangle(double dX1, double dY1, ref double dX2, ref double dY2)
		{
			var l1 = Math.Sqrt(dX1*dX1 + dY1*dY1);
			var l2 = Math.Sqrt(dX2*dX2 + dY2*dY2);
			if (double.IsNaN(l1) || double.IsNaN(l2)) return;
			if (l1 > 0)
			{
				dX2 = dY1 * l2 / l1;
				dY2 = -(dX1 * l2 / l1);
			}
		}
	}
}
