/*
 * Hosts one active editing tool on top of a Display and shows it as an adorner. Tool is a
 * dependency property whose coercion creates an instance of DefaultToolType, passing the editor to
 * its constructor, whenever no tool is set. Changing DefaultToolType runs that coercion again. The
 * tool sits in the editor's adorner layer only while the mouse is over the editor, which the mouse
 * handlers and the Tool change callback maintain together. A replaced tool that implements
 * IApplicable is applied before it is removed.
 */
using Evtetix.Cvb.Wpf.ImageEditorTools;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Evtetix.Cvb.Wpf.Controls
{
  public class ImageEditor : Display
  {
    public static readonly DependencyProperty DefaultToolTypeProperty = DependencyProperty.Register(
      nameof(DefaultToolType), typeof(Type), typeof(ImageEditor),
      new PropertyMetadata(null, OnDefaultToolChanged));

    public static readonly DependencyProperty ToolProperty = DependencyProperty.Register(
      nameof(Tool), typeof(ImageEditorToolBase), typeof(ImageEditor),
      new PropertyMetadata(null, OnToolChanged, CoerceTool));

    public Type DefaultToolType
    {
      get { return (Type)GetValue(DefaultToolTypeProperty); }
      set { SetValue(DefaultToolTypeProperty, value); }
    }

    private static void OnDefaultToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      d.CoerceValue(ToolProperty);
    }

    public ImageEditorToolBase Tool
    {
      get { return (ImageEditorToolBase)GetValue(ToolProperty); }
      set { SetValue(ToolProperty, value); }
    }

    private static void OnToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // The outgoing tool is applied before the adorner layer is looked up, so its work is
      // committed even when no layer exists.
      if (e.OldValue is IApplicable)
        ((IApplicable)e.OldValue).Apply();

      var editor = d as ImageEditor;
      var layer = editor is null ? null : AdornerLayer.GetAdornerLayer(editor);
      if (layer is null)
        return;

      if (e.OldValue is ImageEditorToolBase oldTool)
        layer.Remove(oldTool);

      // The new tool is added only while the pointer is inside, matching the MouseEnter handler;
      // otherwise it appears on the next MouseEnter.
      if (editor.IsMouseOver && e.NewValue is ImageEditorToolBase newTool)
        layer.Add(newTool);
    }

    /// <summary>
    /// Any tool instance passes through unchanged. For null, it tries DefaultToolType with the
    /// editor as the single constructor argument. If that type has no such constructor or is not an
    /// ImageEditorToolBase, the exception is swallowed and null is kept.
    /// </summary>
    private static object CoerceTool(DependencyObject d, object baseValue)
    {
      if (baseValue is ImageEditorToolBase)
        return baseValue;

      var _this = d as ImageEditor;
      if (_this is null || _this.DefaultToolType is null)
        return baseValue;

      try
      {
        return (ImageEditorToolBase)Activator.CreateInstance(_this.DefaultToolType, _this);
      }
      catch
      {
        return baseValue;
      }
    }

    static ImageEditor()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageEditor), new FrameworkPropertyMetadata(typeof(ImageEditor)));
    }

    public ImageEditor()
    {
      // This gives the tool its first coerced value. Later changes to DefaultToolType coerce again
      // through OnDefaultToolChanged.
      CoerceValue(ToolProperty);

      // handledEventsToo keeps the show/hide logic running even when another handler has already
      // marked the mouse event handled.
      AddHandler(MouseEnterEvent, new MouseEventHandler((sender, e) =>
      {
        if (Tool is null)
          return;

        AdornerLayer.GetAdornerLayer(this)?.Add(Tool);
      }), handledEventsToo: true);

      AddHandler(MouseLeaveEvent, new MouseEventHandler((sender, e) =>
      {
        if (Tool is null)
          return;

        AdornerLayer.GetAdornerLayer(this)?.Remove(Tool);
      }), handledEventsToo: true);
    }

    /// <summary>
    /// Commits the current tool's work if it implements IApplicable; otherwise does nothing.
    /// </summary>
    public void ApplyTool()
    {
      if (Tool is IApplicable)
        ((IApplicable)Tool).Apply();
    }
  }
}
