/*
 * Draws a fixed-size crosshair centred in the render area from frozen geometries cached in fields.
 * Changing the size rebuilds the cross and a small move box, then runs the thickness handler,
 * which rebuilds the guidelines and then the pen; OnRender only reads these cached objects. The
 * static constructor forces scaling off, a zero footprint and no resizing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evtetix.Cvb.Wpf.Controls;

namespace Evtetix.Cvb.Wpf.Overlays
{
	using Geometry = System.Windows.Media.Geometry; // Evtetix.Cvb.Geometry is a namespace
	public class CrosshairOverlay : MovableImageOverlay
	{
		#region CrosshairSize

		protected const double CrosshairSizeDefault = 20;

		public static readonly DependencyProperty CrosshairSizeProperty = DependencyProperty.Register
		(
			"CrosshairSize",
			typeof (double),
			typeof (CrosshairOverlay),
			new FrameworkPropertyMetadata(CrosshairSizeDefault, FrameworkPropertyMetadataOptions.AffectsRender, OnCrosshairSizeChanged)
		);

		public double CrosshairSize
		{
			get { return (double) GetValue(CrosshairSizeProperty); }
			set { SetValue(CrosshairSizeProperty, value); }
		}

		/// <summary>
		/// Builds the cross as one unfilled figure in which the stroked segments are the two middle
		/// lines and the unstroked ones only move between them. The move box is a filled square of
		/// half-side min(size/2, 3): a size of 20 gives 7..13.
		/// </summary>
		private static void OnCrosshairSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var crs = d as CrosshairOverlay;
			if (crs == null) return;

			var csSize = (double) e.NewValue;
			var csMid = csSize/2;

			var geom1 = new StreamGeometry();
			using (var gc = geom1.Open())
			{
				gc.BeginFigure(new Point(0, csMid), false, true);
				gc.LineTo(new Point(csSize, csMid), true, false);
				gc.LineTo(new Point(csMid, 0), false, false);
				gc.LineTo(new Point(csMid, csSize), true, false);
				gc.LineTo(new Point(0, csMid), false, false);
			}
			geom1.Freeze();

			crs._crosshairGeometry = geom1;

			var geom2 = new StreamGeometry();
			using (var gc = geom2.Open())
			{
				var l = Math.Min(csMid, 3);
				var lb = csMid - l;
				var ub = csMid + l;
				gc.BeginFigure(new Point(lb, lb), true, true);
				gc.LineTo(new Point(ub, lb), true, true);
				gc.LineTo(new Point(ub, ub), true, true);
				gc.LineTo(new Point(lb, ub), true, true);
			}
			geom2.Freeze();

			crs._moveBoxGeometry = geom2;

			// The guidelines depend on the size, so they and the pen are rebuilt with the current
			// thickness.
			OnStrokeThicknessChanged(d, new DependencyPropertyChangedEventArgs(StrokeThicknessProperty, Double.NaN, crs.StrokeThickness));
		}

		#endregion

		#region Stroke

		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register
			(
				"Stroke",
				typeof (Brush),
				typeof (CrosshairOverlay),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPenPropsChanged)
			);

		public Brush Stroke
		{
			get { return (Brush) GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		/// <summary>
		/// e holds the new value of whichever of Stroke or StrokeThickness changed, and the other
		/// value is read from the overlay.
		/// </summary>
		private static void OnPenPropsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var crs = d as CrosshairOverlay;
			if (crs == null) return;
			Pen pen = null;
			if (e.Property == StrokeProperty)
				pen = new Pen(e.NewValue as Brush, crs.StrokeThickness);
			else
				pen = new Pen(crs.Stroke, (double)e.NewValue);
			pen.Freeze();
			crs._geometryPen = pen;
		}

		#endregion

		#region StrokeThickness

		protected const double StrokeThicknessDefault = 1;

		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register
		(
			"StrokeThickness",
			typeof (double),
			typeof (CrosshairOverlay),
			new FrameworkPropertyMetadata(StrokeThicknessDefault, FrameworkPropertyMetadataOptions.AffectsRender, OnStrokeThicknessChanged)
		);

		public double StrokeThickness
		{
			get { return (double) GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}

		private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var crs = d as CrosshairOverlay;
			if (crs == null) return;

			// A single guideline used for both X and Y: a size of 20 with a thickness of 1 gives
			// 10.5.
			var explicitGuidelines = new[] {(crs.CrosshairSize + (double)e.NewValue)/2};
			var guidelines = new GuidelineSet(explicitGuidelines, explicitGuidelines);
			guidelines.Freeze();
			crs._guidelines = guidelines;

			OnPenPropsChanged(d, e);
		}

		#endregion

		private Geometry _crosshairGeometry;
		private Geometry _moveBoxGeometry;
		private GuidelineSet _guidelines;
		private Pen _geometryPen;

		static CrosshairOverlay()
		{
			// All four coerce callbacks ignore the requested value. Movable only gets a false
			// default, and AffectsRender makes toggling it redraw the move box.
			AutoScaleContentProperty.OverrideMetadata
			(
				typeof(CrosshairOverlay), 
				new FrameworkPropertyMetadata(AutoScaleContent.Off, null, (d, v) => AutoScaleContent.Off)
			);
			OverlayWidthProperty.OverrideMetadata
			(
				typeof(CrosshairOverlay),
				new FrameworkPropertyMetadata(0.0, null, (d, v) => 0.0)
			);
			OverlayHeightProperty.OverrideMetadata
			(
				typeof(CrosshairOverlay),
				new FrameworkPropertyMetadata(0.0, null, (d, v) => 0.0)
			);
			MovableProperty.OverrideMetadata
			(
				typeof(CrosshairOverlay),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
			);
			ResizableProperty.OverrideMetadata
			(
				typeof(CrosshairOverlay),
				new FrameworkPropertyMetadata(false, null, (d, v) => false)
			);
		}

		/// <summary>
		/// Property callbacks do not run for default values, so this builds the geometries,
		/// guidelines and pen before the first render.
		/// </summary>
		public CrosshairOverlay()
		{
			OnCrosshairSizeChanged(this, new DependencyPropertyChangedEventArgs(CrosshairSizeProperty, Double.NaN, CrosshairSize));
		}

		protected override double BorderBreadth
		{
			get { return 0; }
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			if (_geometryPen == null || _crosshairGeometry == null) return;

			var roSize = RenderSize;
			if (Double.IsNaN(roSize.Width) || Double.IsNaN(roSize.Height)) return;

			var csSize = CrosshairSize;

			drawingContext.PushGuidelineSet(_guidelines);
			// Each push is popped in a finally block, so the context stays balanced if drawing
			// throws.
			try
			{
				// Centres the csSize square: a render size of 100×60 with a size of 20 gives an
				// offset of (40,20).
				drawingContext.PushTransform(new TranslateTransform((roSize.Width - csSize)/2, (roSize.Height - csSize)/2));
				try
				{
					drawingContext.DrawGeometry(null, _geometryPen, _crosshairGeometry);
					if (this.Movable)
						drawingContext.DrawGeometry(Brushes.Transparent, null, _moveBoxGeometry);
				}
				finally
				{
					drawingContext.Pop();
				}
			}
			finally
			{
				drawingContext.Pop();
			}
		}
	}
}
