using System;
using System.Windows;

//! The `.Adorners` namespace offers various adorners which can be used to customize the view of elements within the `.Controls.Display`.
namespace Evtetix.Cvb.Wpf.Adorners
{
	internal static class PointVectorExtensions
	{
		public static bool IsNaN(this Point pt)
		{
			return double.IsNaN(pt.X) || double.IsNaN(pt.Y);
		}

		/// <summary>
		/// A zero vector has no direction, so its angle is NaN instead of the 0 that Atan2 would
		/// return.
		/// </summary>
		public static Angle CalculatePhi(this Vector v)
		{
			if (v.X == 0 && v.Y == 0)
			{
				return Angle.FromRadians(double.NaN);
			}
			return Angle.FromRadians(Math.Atan2(v.Y, v.X), false);
		}
	}
}
