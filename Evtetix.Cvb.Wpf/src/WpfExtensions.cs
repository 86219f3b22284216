using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Evtetix.Cvb.Wpf
{
	/// <summary>
	/// Small helpers shared by the controls, overlays and converters of this assembly.
	/// </summary>
	internal static class WpfExtensions
	{
		/// <summary>
		/// The nearest ancestor of type <typeparamref name="T"/> in the visual tree, or null.
		/// </summary>
		public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			var parent = VisualTreeHelper.GetParent(element);
			while (parent != null && !(parent is T))
				parent = VisualTreeHelper.GetParent(parent);
			return parent as T;
		}

		/// <summary>
		/// default(T) for the given type: null for reference types, zero for value types.
		/// </summary>
		public static object GetDefaultValue(this Type type)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		/// <summary>
		/// The borders of <paramref name="rect"/> that lie within <paramref name="tolerance"/> of
		/// <paramref name="pt"/> (a corner gives two), or <see cref="RectPos.None"/>.
		/// </summary>
		public static RectPos GetRectPos(this System.Windows.Rect rect, Point pt, double tolerance)
		{
			var result = RectPos.None;
			if (pt.X < rect.Left - tolerance || pt.X > rect.Right + tolerance
				|| pt.Y < rect.Top - tolerance || pt.Y > rect.Bottom + tolerance)
				return result;

			if (Math.Abs(pt.X - rect.Left) <= tolerance) result |= RectPos.LeftBorder;
			else if (Math.Abs(pt.X - rect.Right) <= tolerance) result |= RectPos.RightBorder;
			if (Math.Abs(pt.Y - rect.Top) <= tolerance) result |= RectPos.TopBorder;
			else if (Math.Abs(pt.Y - rect.Bottom) <= tolerance) result |= RectPos.BottomBorder;
			return result;
		}

		/// <summary>
		/// The sizing cursor for a border position, the move cursor for the center, null for none.
		/// </summary>
		public static Cursor ToCursor(this RectPos pos)
		{
			switch (pos)
			{
				case RectPos.LeftBorder | RectPos.TopBorder:
				case RectPos.RightBorder | RectPos.BottomBorder:
					return Cursors.SizeNWSE;
				case RectPos.RightBorder | RectPos.TopBorder:
				case RectPos.LeftBorder | RectPos.BottomBorder:
					return Cursors.SizeNESW;
				case RectPos.LeftBorder:
				case RectPos.RightBorder:
					return Cursors.SizeWE;
				case RectPos.TopBorder:
				case RectPos.BottomBorder:
					return Cursors.SizeNS;
				case RectPos.Center:
					return Cursors.SizeAll;
				default:
					return null;
			}
		}

		public static System.Windows.Rect ToWindowsRect(this Rect rect)
		{
			return new System.Windows.Rect(rect.Left, rect.Top, rect.Width, rect.Height);
		}

		/// <summary>
		/// Whether the image position lies within the rectangle's pixels.
		/// </summary>
		public static bool Contains(this Rect rect, Point pt)
		{
			return rect.Contains(new Point2Dd(pt.X, pt.Y));
		}
	}
}
