using System;

namespace Evtetix.Cvb.Wpf
{
	/// <summary>
	/// Defines filters that specify under which mouse conditions an event is taken into account.
	/// </summary>
	[Flags]
	public enum MouseEventFilter : int {
		/// <summary>
		/// No filter is applied.
		/// </summary>
		None = 0,
		/// <summary>
		/// The mouse pointer is over the element or one of its children.
		/// </summary>
		MouseOver = 1,
		/// <summary>
		/// The mouse pointer is directly over the element.
		/// </summary>
		MouseDirectlyOver = 2,
	}
}
