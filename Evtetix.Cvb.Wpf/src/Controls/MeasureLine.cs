/*
 * Draws a dimension line along one side of its content and labels it with a number. Placement
 * picks the side. It sets which of columns c1/c2 and rows r1/r2 take star or auto size, shows
 * either HorizontalGrid or VerticalGrid, and rotates the grid and text so the line faces that
 * side. ValueSource chooses the label text by rebinding TextH and TextV. The label shows either
 * the rendered width or height of those grids, or the Value property. MeasureLineExtensions maps
 * each placement to the orientation the layout switch needs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf.Controls
{

  public static class MeasureLineExtensions
  {
    /// <summary>
    /// Top and Bottom give Horizontal, Left and Right give Vertical. Any other value, such as an
    /// int cast to the enum, throws.
    /// </summary>
    public static Orientation ToOrientation(this MeasureLinePlacement v)
    {
      switch (v)
      {
        case MeasureLinePlacement.Top:
        case MeasureLinePlacement.Bottom:
          return Orientation.Horizontal;
        case MeasureLinePlacement.Left:
        case MeasureLinePlacement.Right:
          return Orientation.Vertical;
        default:
          throw new Exception();
      }
    }
  }

  /// <summary>
  /// Interaction logic for MeasureLine.xaml
  /// </summary>
  public partial class MeasureLine : UserControl
  {
    protected const MeasureLinePlacement PlacementDefault = MeasureLinePlacement.Top;
    protected const MeasureLineValueSource ValueSourceDefault = MeasureLineValueSource.ActualSize;

    public static readonly DependencyProperty PlacementProperty = DependencyProperty.Register(
      nameof(Placement), typeof(MeasureLinePlacement), typeof(MeasureLine),
      new PropertyMetadata(PlacementDefault, OnPlacementChanged));

    /// <summary>
    /// NaN by default; the label shows this number only when ValueSource is Value.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      nameof(Value), typeof(double), typeof(MeasureLine),
      new PropertyMetadata(double.NaN));

    public static readonly DependencyProperty ValueSourceProperty = DependencyProperty.Register(
      nameof(ValueSource), typeof(MeasureLineValueSource), typeof(MeasureLine),
      new PropertyMetadata(ValueSourceDefault, OnValueSourceChanged));

    public MeasureLine()
    {
      InitializeComponent();
      // WPF does not raise the changed callback for a default value, so it is called by hand to
      // lay out the default Top placement. A fake old value of Bottom keeps the equality check
      // below from returning early.
      OnPlacementChanged(this, new DependencyPropertyChangedEventArgs(PlacementProperty, MeasureLinePlacement.Bottom, PlacementDefault));
    }

    public MeasureLinePlacement Placement
    {
      get { return (MeasureLinePlacement)GetValue(PlacementProperty); }
      set { SetValue(PlacementProperty, value); }
    }

    protected static void OnPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var newValue = (MeasureLinePlacement)e.NewValue;
      var oldValue = (MeasureLinePlacement)e.OldValue;
      // Equal old and new values leave the layout untouched; the constructor relies on supplying a
      // different old value.
      if (newValue == oldValue)
        return;

      var _this = d as MeasureLine;

      if (_this is null)
        return;

      // For horizontal placements, c2 and r1 take the remaining space while c1 and r2 size to
      // content. Vertical placements swap those roles.
      switch (newValue.ToOrientation())
      {
        case Orientation.Horizontal:
          _this.c1.Width = GridLength.Auto;
          _this.c2.Width = new GridLength(1, GridUnitType.Star);
          _this.r1.Height = new GridLength(1, GridUnitType.Star);
          _this.r2.Height = GridLength.Auto;
          break;
        case Orientation.Vertical:
          _this.c1.Width = new GridLength(1, GridUnitType.Star);
          _this.c2.Width = GridLength.Auto;
          _this.r1.Height = GridLength.Auto;
          _this.r2.Height = new GridLength(1, GridUnitType.Star);
          break;
      }

      // Left and Top leave the grid unrotated. Right turns VerticalGrid by 180 degrees and leaves
      // TextV at its -90 degree turn. Bottom turns both HorizontalGrid and TextH by 180 degrees.
      switch (newValue)
      {
        case MeasureLinePlacement.Left:
          _this.HorizontalGrid.Visibility = Visibility.Collapsed;
          _this.VerticalGrid.Visibility = Visibility.Visible;
          _this.TextV.RenderTransform = new RotateTransform(-90);
          _this.VerticalGrid.RenderTransform = Transform.Identity;
          break;
        case MeasureLinePlacement.Top:
          _this.HorizontalGrid.Visibility = Visibility.Visible;
          _this.VerticalGrid.Visibility = Visibility.Collapsed;
          _this.TextH.RenderTransform = Transform.Identity;
          _this.HorizontalGrid.RenderTransform = Transform.Identity;
          break;
        case MeasureLinePlacement.Right:
          _this.HorizontalGrid.Visibility = Visibility.Collapsed;
          _this.VerticalGrid.Visibility = Visibility.Visible;
          _this.TextV.RenderTransform = new RotateTransform(-90);
          _this.VerticalGrid.RenderTransform = new RotateTransform(180);
          break;
        case MeasureLinePlacement.Bottom:
          _this.HorizontalGrid.Visibility = Visibility.Visible;
          _this.VerticalGrid.Visibility = Visibility.Collapsed;
          _this.TextH.RenderTransform = new RotateTransform(180);
          _this.HorizontalGrid.RenderTransform = new RotateTransform(180);
          break;
      }
    }

    public double Value
    {
      get { return (double)GetValue(ValueProperty); }
      set { SetValue(ValueProperty, value); }
    }

    public MeasureLineValueSource ValueSource
    {
      get { return (MeasureLineValueSource)GetValue(ValueSourceProperty); }
      set { SetValue(ValueSourceProperty, value); }
    }

    protected static void OnValueSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var newValue = (MeasureLineValueSource)e.NewValue;
      var oldValue = (MeasureLineValueSource)e.OldValue;
      if (newValue == oldValue)
        return;

      var _this = d as MeasureLine;

      if (_this is null)
        return;

      // Bindings are found by element name, so the nameof strings must match the names given to
      // these elements in the control's markup. Both text blocks are rebound on every switch,
      // though only the visible grid's text shows.
      switch (newValue)
      {
        // ActualSize ties the horizontal label to HorizontalGrid.ActualWidth and the vertical
        // label to VerticalGrid.ActualHeight, so the number follows the rendered layout size.
        case MeasureLineValueSource.ActualSize:
          _this.TextH.SetBinding(TextBlock.TextProperty, new Binding
          {
            Path = new PropertyPath("ActualWidth"),
            ElementName = nameof(HorizontalGrid),
            Mode = BindingMode.OneWay
          });

          _this.TextV.SetBinding(TextBlock.TextProperty, new Binding
          {
            Path = new PropertyPath("ActualHeight"),
            ElementName = nameof(VerticalGrid),
            Mode = BindingMode.OneWay
          });
          break;
        // Both labels bind one-way to the same Value of the element named MyMeasureLine; setting
        // Value updates whichever label is visible.
        case MeasureLineValueSource.Value:
          _this.TextH.SetBinding(TextBlock.TextProperty, new Binding
          {
            Path = new PropertyPath("Value"),
            ElementName = nameof(MyMeasureLine),
            Mode = BindingMode.OneWay
          });

          _this.TextV.SetBinding(TextBlock.TextProperty, new Binding
          {
            Path = new PropertyPath("Value"),
            ElementName = nameof(MyMeasureLine),
            Mode = BindingMode.OneWay
          });
          break;
      }
    }
  }
}
