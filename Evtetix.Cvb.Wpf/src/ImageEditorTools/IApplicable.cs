namespace Evtetix.Cvb.Wpf.ImageEditorTools {
	/// <summary>
	/// Defines methods, properties and events to support bit operations.
	/// </summary>
	public interface IApplicable {
		/// <summary>
		/// Applies the defined current operation to the image that is being bound to
		/// the Image property.
		/// </summary>
		void Apply();
	}

}
