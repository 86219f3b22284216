namespace Evtetix.Cvb.Wpf
{
	/// <summary>
	/// Defines values that specify whether an occuring event is handled or not.
	/// </summary>
	public enum EventPolicy {
		/// <summary>
		/// Event will be handled and, therefore, not be further flooded through parent
		/// classes in the object hierarchy.
		/// </summary>
		MarkAsHandled = 0,
		/// <summary>
		/// Event will be handled but can be flooded through parent classes in the object hierarchy.
		/// Such classes then also get the possibility to handle the event.
		/// </summary>
		PassOn = 1
	}
}
