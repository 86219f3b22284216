/*
 * Serves as the abstract base for image editor tools. Each tool is an Adorner on an ImageEditor
 * and exposes child visuals that subclasses put into Visuals. It re-raises changes of the editor's
 * OverlayCanvas and Image properties, seen through PropertyChangeNotifier, as typed events. It
 * also forwards the editor's ActualZoomFactorChanged and ActualZoomCenterChanged routed events as
 * plain events. Subscriptions are made on Loaded and removed on Unloaded, so a tool hears these
 * changes only while loaded.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using ImageEditorControl = Evtetix.Cvb.Wpf.Controls.ImageEditor;
using DisplayCanvasControl = Evtetix.Cvb.Wpf.Controls.DisplayCanvas;
using ZoomEventArgs = Evtetix.Cvb.Wpf.Controls.DisplayZoomEventArgs;

namespace Evtetix.Cvb.Wpf.ImageEditorTools
{
  using Rect = System.Windows.Rect; // Evtetix.Cvb.Rect is a type of the enclosing namespace
  public abstract class ImageEditorToolBase : Adorner
  {
    /// <summary>
    /// New tools show the cross cursor unless a subclass or caller sets another.
    /// </summary>
    public static readonly DependencyProperty ToolCursorProperty = DependencyProperty.Register(
      nameof(ToolCursor), typeof(Cursor), typeof(ImageEditorToolBase),
      new PropertyMetadata(Cursors.Cross));

    private readonly PropertyChangeNotifier _overlayCanvasChangeNotifier;
    private readonly PropertyChangeNotifier _cvbImageChangeNotifier;
    /// <summary>
    /// These handlers are built once in the constructor. Loaded and Unloaded then add and remove
    /// the very same delegate instances.
    /// </summary>
    private EventHandler<PropertyValueChangedEventArgs<Object>> _imageChangedHandler;
    private EventHandler<PropertyValueChangedEventArgs<Object>> _overlayCanvasChangedHandler;

    public event EventHandler<PropertyValueChangedEventArgs<Image>> ParentImageChanged;
    public event EventHandler<PropertyValueChangedEventArgs<DisplayCanvasControl>> ParentDisplayCanvasChanged;
    public event EventHandler<ZoomEventArgs> ParentActualZoomCenterChanged;
    public event EventHandler<ZoomEventArgs> ParentActualZoomFactorChanged;

    public Cursor ToolCursor
    {
      get { return (Cursor)GetValue(ToolCursorProperty); }
      set { SetValue(ToolCursorProperty, value); }
    }

    /// <summary>
    /// Subclasses add their drawn children here; GetVisualChild and VisualChildrenCount expose
    /// exactly this collection to the visual tree.
    /// </summary>
    protected readonly VisualCollection Visuals;

    /// <summary>
    /// The rectangle is rebuilt from the editor's four viewport properties on every read, so it
    /// always reflects the current values.
    /// </summary>
    protected Rect ImageViewportRect
    {
      get { return new Rect(
        ParentEditor.ImageViewportHorizontalOffset, ParentEditor.ImageViewportVerticalOffset,
        ParentEditor.ImageViewportWidth, ParentEditor.ImageViewportHeight); }
    }

    /// <summary>
    /// AdornedElement is the editor passed to the constructor, so this returns that editor.
    /// </summary>
    public ImageEditorControl ParentEditor { get { return AdornedElement as ImageEditorControl; } }

    protected ImageEditorToolBase(ImageEditorControl editor): base(editor)
    {
      {//Notifiers
        // One notifier per watched editor property. They exist for the tool's whole life, but
        // their ValueChanged events are subscribed only while the tool is loaded.
        _overlayCanvasChangeNotifier = new PropertyChangeNotifier(
          editor, ImageEditorControl.OverlayCanvasProperty);
        _cvbImageChangeNotifier = new PropertyChangeNotifier(
          editor, ImageEditorControl.ImageProperty);
      }

      Visuals = new VisualCollection(this);

      // Both handler fields must exist before the Loaded handler below runs, because it subscribes
      // these fields.
      InitOverlayCanvasChangedHandler();
      InitImageChangedHandler();

      {//Unsubsributably handles
        // The zoom lambdas are held in locals captured by both the Loaded and Unloaded handlers,
        // so RemoveHandler gets the instances AddHandler registered.
        EventHandler<ZoomEventArgs> actualZoomFactorChangedHandler =
          new EventHandler<ZoomEventArgs>((sender, e) =>
          {
            ParentActualZoomFactorChanged?.Invoke(sender, e);
          });
        EventHandler<ZoomEventArgs> actualZoomCenterChangedHandler =
          new EventHandler<ZoomEventArgs>((sender, e) =>
          {
            ParentActualZoomCenterChanged?.Invoke(sender, e);
          });

        // Loaded and Unloaded can fire repeatedly as the tool enters and leaves the adorner layer.
        // Pairing subscribe with unsubscribe keeps each handler attached at most once.
        AddHandler(LoadedEvent, new RoutedEventHandler((sender, e) =>
        {//this
          _overlayCanvasChangeNotifier.ValueChanged += _overlayCanvasChangedHandler;
          _cvbImageChangeNotifier.ValueChanged += _imageChangedHandler;
          editor.AddHandler(Evtetix.Cvb.Wpf.Controls.Display.ActualZoomFactorChangedEvent,
            actualZoomFactorChangedHandler, handledEventsToo: true);
          editor.AddHandler(Evtetix.Cvb.Wpf.Controls.Display.ActualZoomCenterChangedEvent,
            actualZoomCenterChangedHandler, handledEventsToo: true);
        }), handledEventsToo: true);

        AddHandler(UnloadedEvent, new RoutedEventHandler((sender, e) =>
        {//this
          _overlayCanvasChangeNotifier.ValueChanged -= _overlayCanvasChangedHandler;
          _cvbImageChangeNotifier.ValueChanged -= _imageChangedHandler;
          editor.RemoveHandler(Evtetix.Cvb.Wpf.Controls.Display.ActualZoomFactorChangedEvent,
            actualZoomFactorChangedHandler);
          editor.RemoveHandler(Evtetix.Cvb.Wpf.Controls.Display.ActualZoomCenterChangedEvent,
            actualZoomCenterChangedHandler);
        }), handledEventsToo: true);
      }
    }

    protected override Visual GetVisualChild(int index)
    {
      return Visuals[index];
    }

    protected override int VisualChildrenCount { get { return Visuals.Count; } }

    private void InitOverlayCanvasChangedHandler()
    {
      // Untyped old and new values are cast with as, so a value that is not a DisplayCanvas
      // arrives as null.
      _overlayCanvasChangedHandler = new EventHandler<PropertyValueChangedEventArgs<Object>>(
      (sender, e) =>
      {
        ParentDisplayCanvasChanged?.Invoke(sender,
          new PropertyValueChangedEventArgs<DisplayCanvasControl>(
            e.OldValue as DisplayCanvasControl,
            e.NewValue as DisplayCanvasControl));
      });
    }

    private void InitImageChangedHandler()
    {
      // Same pattern for the Image property: values of any other type are passed on as null.
      _imageChangedHandler = new EventHandler<PropertyValueChangedEventArgs<Object>>(
      (sender, e) =>
      {
        ParentImageChanged?.Invoke(sender,
          new PropertyValueChangedEventArgs<Image>(
            e.OldValue as Image,
            e.NewValue as Image));
      });
    }
  }
}
