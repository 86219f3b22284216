namespace Evtetix.Cvb.Forms.Controls {
	/// <summary>
	/// The most detailed GenICam visibility level the grid shows; the values are the standard's
	/// visibility numbers passed to the native grid.
	/// </summary>
	public enum MaxVisibility {
		Beginner = 0,
		Expert = 1,
		Guru = 2,
	}
}
