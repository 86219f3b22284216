using System;

namespace Evtetix.Cvb
{
	/// <summary>
	/// ComponentsPointer3D defines pointers to the different axis of a point cloud.
	/// </summary>
	public class SparseComponentsPointer3D<T> : ComponentsPointer3D
		where T : struct
	{

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe internal SparseComponentsPointer3D(LinearPlaneAccess1D x, LinearPlaneAccess1D y, LinearPlaneAccess1D z,
			LinearPlaneAccess1D? w, LinearPlaneAccess1D? confidence, long numPoints)
			: base(x, y, z, w, confidence)
		{
			var pointType = typeof(T);
			if (!CheckPointTypeValidity(pointType))
			{
				throw new ArgumentException("T", "T must be one of the Evtetix.Cvb.Point3D types");
			}

			// create the functions for writing and reading a point for performing the checks only one time.
			_getPoint = MakeGetPointFunc(pointType);

			_setPoint = MakeSetPointAction(pointType);

			_numPoints = numPoints;
		}

		/// <summary>
		/// Retrieves a point from a given point cloud.
		/// </summary>
		public T this[int i]
		{
			get
			{
				if (i < 0 || i >= _numPoints)
				{
					throw new ArgumentOutOfRangeException("i", string.Format(
						"Index must be positive and smaller than the amount of points in the point cloud ({0})",
						_numPoints));
				}

				return (T)_getPoint(i);
			}

			set
			{
				if (i < 0 || i >= _numPoints)
				{
					throw new ArgumentOutOfRangeException("i", string.Format(
						"Index must be positive and smaller than the amount of points in the point cloud ({0})",
						_numPoints));
				}

				_setPoint(i, value);
			}
		}

		private Func<int, object> MakeGetPointFunc(Type pointType)
		{
			if (pointType == typeof(Point3Dd))
			{
				return (i => (object)GetPoint3Dd(i));
			}
			else if (pointType == typeof(Point3Df))
			{
				return (i => (object)GetPoint3Df(i));
			}
			else if (pointType == typeof(Point3Dhd))
			{
				return (i => (object)GetPoint3Dhd(i));
			}
			else if (pointType == typeof(Point3Dhf))
			{
				return (i => (object)GetPoint3Dhf(i));
			}
			else if (pointType == typeof(Point3Dcd))
			{
				return (i => (object)GetPoint3Dcd(i));
			}
			else if (pointType == typeof(Point3Dcf))
			{
				return (i => (object)GetPoint3Dcf(i));
			}

			throw new ArgumentException("T", "T must be one of the Evtetix.Cvb.Point3D types");

		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Dd GetPoint3Dd(int i)
		{
			var x = *(double*)(X.BasePtr + i * (int)X.Increment);
			var y = *(double*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(double*)(Z.BasePtr + i * (int)Z.Increment);
			return new Point3Dd(x, y, z);
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Df GetPoint3Df(int i)
		{
			var x = *(float*)(X.BasePtr + i * (int)X.Increment);
			var y = *(float*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(float*)(Z.BasePtr + i * (int)Z.Increment);
			return new Point3Df(x, y, z);
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Dhd GetPoint3Dhd(int i)
		{
			var x = *(double*)(X.BasePtr + i * (int)X.Increment);
			var y = *(double*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(double*)(Z.BasePtr + i * (int)Z.Increment);
			double w = 0;
			if (W != null)
			{
				var localW = W.Value;
				w = *(double*)(localW.BasePtr + i * (int)localW.Increment);
				return new Point3Dhd(x, y, z, w);
			}
			return new Point3Dhd(x, y, z);
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Dhf GetPoint3Dhf(int i)
		{
			var x = *(float*)(X.BasePtr + i * (int)X.Increment);
			var y = *(float*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(float*)(Z.BasePtr + i * (int)Z.Increment);
			float w = 0;
			if (W != null)
			{
				var localW = W.Value;
				w = *(float*)(localW.BasePtr + i * (int)localW.Increment);
				return new Point3Dhf(x, y, z, w);
			}
			return new Point3Dhf(x, y, z);
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Dcd GetPoint3Dcd(int i)
		{
			var x = *(double*)(X.BasePtr + i * (int)X.Increment);
			var y = *(double*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(double*)(Z.BasePtr + i * (int)Z.Increment);
			double c = 0;
			if (Confidence != null)
			{
				var localC = Confidence.Value;
				c = *(double*)(localC.BasePtr + i * (int)localC.Increment);
				return new Point3Dcd(x, y, z, c);
			}
			return new Point3Dcd(x, y, z);
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private Point3Dcf GetPoint3Dcf(int i)
		{
			var x = *(float*)(X.BasePtr + i * (int)X.Increment);
			var y = *(float*)(Y.BasePtr + i * (int)Y.Increment);
			var z = *(float*)(Z.BasePtr + i * (int)Z.Increment);
			float c = 0;
			if (Confidence != null)
			{
				var localC = Confidence.Value;
				c = *(float*)(localC.BasePtr + i * (int)localC.Increment);
				return new Point3Dcf(x, y, z, c);
			}
			return new Point3Dcf(x, y, z);
		}
		
		private Action<int, object> MakeSetPointAction(Type pointType)
		{
			if (pointType == typeof(Point3Dd))
			{
				return ((i, p) => SetPoint3Dd(i, (Point3Dd)p));
			}
			else if (pointType == typeof(Point3Df))
			{
				return ((i, p) => SetPoint3Df(i, (Point3Df)p));
			}
			else if (pointType == typeof(Point3Dhd))
			{
				return ((i, p) => SetPoint3Dhd(i, (Point3Dhd)p));
			}
			else if (pointType == typeof(Point3Dhf))
			{
				return ((i, p) => SetPoint3Dhf(i, (Point3Dhf)p));
			}
			else if (pointType == typeof(Point3Dcd))
			{
				return ((i, p) => SetPoint3Dcd(i, (Point3Dcd)p));
			}
			else if (pointType == typeof(Point3Dcf))
			{
				return ((i, p) => SetPoint3Dcf(i, (Point3Dcf)p));
			}

			throw new ArgumentException("T", "T must be one of the Evtetix.Cvb.Point3D types");
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Dd(int i, Point3Dd p)
		{
			*(double*)(X.BasePtr + i * (int)X.Increment) = p.X;
			*(double*)(Y.BasePtr + i * (int)Y.Increment) = p.Y;
			*(double*)(Z.BasePtr + i * (int)Z.Increment) = p.Z;
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Df(int i, Point3Df p)
		{
			*(float*)(X.BasePtr + i * (int)X.Increment) = p.X;
			*(float*)(Y.BasePtr + i * (int)Y.Increment) = p.Y;
			*(float*)(Z.BasePtr + i * (int)Z.Increment) = p.Z;
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Dhd(int i, Point3Dhd p)
		{
			*((double*)(X.BasePtr + i * (int)X.Increment)) = p.X;
			*((double*)(Y.BasePtr + i * (int)Y.Increment)) = p.Y;
			*((double*)(Z.BasePtr + i * (int)Z.Increment)) = p.Z;
			if (W != null)
			{
				var localW = W.Value;
				*((double*)(localW.BasePtr + i * (int)localW.Increment)) = p.W;
			}
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Dhf(int i, Point3Dhf p)
		{
			*((float*)(X.BasePtr + i * (int)X.Increment)) = p.X;
			*((float*)(Y.BasePtr + i * (int)Y.Increment)) = p.Y;
			*((float*)(Z.BasePtr + i * (int)Z.Increment)) = p.Z;
			if (W != null)
			{
				var localW = W.Value;
				*((float*)(localW.BasePtr + i * (int)localW.Increment)) = p.W;
			}
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Dcd(int i, Point3Dcd p)
		{
			*((double*)(X.BasePtr + i * (int)X.Increment)) = p.X;
			*((double*)(Y.BasePtr + i * (int)Y.Increment)) = p.Y;
			*((double*)(Z.BasePtr + i * (int)Z.Increment)) = p.Z;
			if (Confidence != null)
			{
				var localC = Confidence.Value;
				*((double*)(localC.BasePtr + i * (int)localC.Increment)) = p.C;
			}
		}

#if !CVB_NETFX_4
		[System.Security.SecurityCritical]
#endif
		unsafe private void SetPoint3Dcf(int i, Point3Dcf p)
		{
			*((float*)(X.BasePtr + i * (int)X.Increment)) = p.X;
			*((float*)(Y.BasePtr + i * (int)Y.Increment)) = p.Y;
			*((float*)(Z.BasePtr + i * (int)Z.Increment)) = p.Z;
			if (Confidence != null)
			{
				var localC = Confidence.Value;
				*((float*)(localC.BasePtr + i * (int)localC.Increment)) = p.C;
			}
		}

		private readonly Func<int, object> _getPoint;

		private readonly Action<int, object> _setPoint;

		private readonly long _numPoints;

	}
}
