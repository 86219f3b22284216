using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Manages access to underlying data buffers for a <see cref="PointCloud3D"/>.
    /// </summary>
    /// <remarks>
    /// Instances of this type are available to managed code only implicitly by accessing the
    /// pointer components of a <see cref="PointCloud3D"/>. They should never be instantiated manually.
    /// <para/>
    /// To assign the contents of a <see cref="PointCloud3D"/> instance to a new cloud, one must first create
    /// the new cloud and get the pointer components. Getting and setting properties on this type sets
    /// or retrieves the individual components of the cloud independent of acquisition images.
    /// </remarks>
    public class ComponentsPointer3D
    {
        /// <summary>
        /// W and Confidence are nullable because a cloud may lack those buffers, while X, Y and Z
        /// must always be present.
        /// </summary>
        internal ComponentsPointer3D(LinearPlaneAccess1D x, LinearPlaneAccess1D y, LinearPlaneAccess1D z, LinearPlaneAccess1D? w, LinearPlaneAccess1D? confidence)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
            Confidence = confidence;
        }

        /// <summary>
        /// Gets the X coordinate information of the accessed cloud.
        /// </summary>
        public LinearPlaneAccess1D X { get; }

        /// <summary>
        /// Gets the Y coordinate information of the accessed cloud.
        /// </summary>
        public LinearPlaneAccess1D Y { get; }

        /// <summary>
        /// Gets the Z coordinate information of the accessed cloud.
        /// </summary>
        public LinearPlaneAccess1D Z { get; }

        /// <summary>
        /// Gets the optional W component of the accessed cloud.
        /// </summary>
        public LinearPlaneAccess1D? W { get; }

        /// <summary>
        /// Gets the optional confidence component of the accessed cloud.
        /// </summary>
        public LinearPlaneAccess1D? Confidence { get; }

        /// <summary>
        /// Checks if a given type is a valid Point3D type.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns>Whether the type is valid</returns>
        protected static bool CheckPointTypeValidity(Type t)
        {
            // These six types are exactly the ones the dense accessor builds getter and setter
            // paths for. Adding a type here without adding both paths makes construction throw
            // ArgumentException later.
            return t == typeof(Point3Dd) ||
                   t == typeof(Point3Df) ||
                   t == typeof(Point3Dhd) ||
                   t == typeof(Point3Dhf) ||
                   t == typeof(Point3Dcd) ||
                   t == typeof(Point3Dcf);
        }
    }
}
