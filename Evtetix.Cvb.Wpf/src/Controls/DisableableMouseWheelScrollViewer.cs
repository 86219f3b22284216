/*
 * A ScrollViewer whose mouse-wheel scrolling can be switched off through a bindable property. When
 * it is off, wheel events still reach OnMouseWheel but are not passed on to the base scrolling
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evtetix.Cvb.Wpf.Controls
{
    public class DisableableMouseWheelScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty IsMouseWheelEnabledProperty = DependencyProperty.Register(
            "IsMouseWheelEnabled", typeof(bool), typeof(DisableableMouseWheelScrollViewer), new PropertyMetadata(true));

        public bool IsMouseWheelEnabled
        {
            get
            {
                return (bool)GetValue(IsMouseWheelEnabledProperty);
            }
            set
            {
                SetValue(IsMouseWheelEnabledProperty, value);
            }
        }

        /// <summary>
        /// When the flag is false, the base handler is skipped, so the wheel does not scroll this
        /// viewer.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (IsMouseWheelEnabled)
            {
                base.OnMouseWheel(e);
            }
        }
    }
}
