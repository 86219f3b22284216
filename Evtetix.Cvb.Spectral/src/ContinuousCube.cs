namespace Evtetix.Cvb.Spectral
{
	/// <summary>
	/// Representation of a continuous Cube - a raw container.
	/// </summary>
	public class ContinuousCube : Cube
	{
		internal ContinuousCube(System.IntPtr handle)
			: base(handle)
		{
			// Rejects handles whose cube kind is not a continuous cube, so a wrapped handle always
			// has the continuous layout.
			if (Cube.GetCubeKind(handle) != CubeType.ContinuousCube)
				throw new System.ArgumentException("handle is not a continuous cube handle", "handle");
		}
	}
}
