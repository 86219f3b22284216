namespace Evtetix.Cvb.Wpf.Converters {

	/// <summary>
	/// BoolToVisibilityConverter specifies the conversion direction.
	/// </summary>
	public enum BoolToVisibilityConversion {
		/// <summary>
		/// Conversion "boolean to visibility" takes values true to set to visible and false to hidden.
		/// Conversion "visibility to boolean" takes values visible to set to true and hidden to false.
		/// </summary>
		TrueVisibleFalseHidden = 0,
		/// <summary>
		/// Conversion "boolean to visibility" takes values true to set to visible and false to collapsed.
		/// Conversion "visibility to boolean" takes values visible to set to true and collapsed to false.
		/// </summary>
		TrueVisibleFalseCollapsed,
		/// <summary>
		/// Conversion "boolean to visibility" takes values true to set to hidden and false to visible.
		/// Conversion "visibility to boolean" takes values visible to set to false and hidden to true.
		/// </summary>
		TrueHiddenFalseVisible,
		/// <summary>
		/// Conversion "boolean to visibility" takes values true to set to collapsed and false to visible.
		/// Conversion "visibility to boolean" takes values visible to set to false and collapsed to true.
		/// </summary>
		TrueCollapsedFalseVisible
	}

	/// <summary>
	/// StringToEqualAndUnequalConverter needs to be able to branch between checking for
	/// equality and inequality. 
	/// </summary>
	public enum TernaryEqualityCheck {
		/// <summary>
		/// Conversion to output checks for equality.
		/// </summary>
		Equality = 0,
		/// <summary>
		/// Conversion to output checks for inequality.
		/// </summary>
		Inequality = 1
	}

}
