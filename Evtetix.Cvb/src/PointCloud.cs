using System;
using System.Collections.Generic;
using System.Linq;

using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb {
    /// <summary>
    /// Provides functionality to handle data from a point cloud provider.
    /// </summary>
    public abstract partial class PointCloud : INativeHandle, IDisposable, ICloneable {
        readonly SafeCvbObjectHandle _handle;

        /// <summary>
        /// Loads a point cloud from a file and returns the corresponding PointCloud instance.
        /// </summary>
        /// <param name="fileName">Path to a file.</param>
        /// <returns>New point cloud object</returns>
        public static PointCloud FromFile(string fileName) {
            // Loading without flags always requests Float points.
            return FromFile(fileName, PointCloudFlags.Float);
        }

        /// <summary>
        /// Loads a point cloud from a file and returns the corresponding PointCloud instance.
        /// </summary>
        /// <param name="fileName">Path to a file.</param>
        /// <param name="flags"><see cref="PointCloudFlags"/></param>
        /// <returns>New point cloud object</returns>
        public static PointCloud FromFile(string fileName, PointCloudFlags flags) {
            // Both null and empty names are rejected here, before any native call.
            if (string.IsNullOrEmpty(fileName)) {
                throw new ArgumentException("fileName");
            }

            IntPtr handle = IntPtr.Zero;
            // The wide and narrow variants must get the same flag bits, so the result doesn't
            // depend on which variant runs. The lambdas write the same captured handle.
            int result = StringUtilities.UnmanagedStringCall(() => CVCore3DLib.LoadFileW(fileName, (int)flags | 0x02000000, out handle),
                                                 () => CVCore3DLib.LoadFile(fileName, (int)flags | 0x02000000, out handle));
            // Native calls report failure as a negative result. Zero and positive values count as
            // success.
            if (result < 0) {
                throw CvbException.FromCvbResult(result, "Error loading point cloud");
            }

            // The handle from the load goes straight into the typed wrapper without an extra
            // ShareObject call.
            return CreateTypedPointCloud(handle);
        }

        /// <summary>
        /// Loads a point cloud from a Composite Image and returns the corresponding PointCloud instance.
        /// </summary>
        /// <param name="obj">Composite Image</param>
        public static PointCloud FromComposite(Composite obj) {
            if (obj == null) {
                throw new ArgumentNullException("obj");
            }

            // The composite keeps its own reference to the handle, so this wrapper must add one
            // rather than take over the composite's.
            return FromHandle(obj.Handle, ShareObject.Yes);
        }

        /// <summary>
        /// Takes a native GenICam 'CVC3DPointCloud' handle and creates the appropriate managed PointCloud object.
        /// </summary>
        /// <param name="handle">native handle</param>
        /// <param name="doShare">indicates whether the ownership is shared and reference count to the native handle should be increased</param>
        /// <returns>corresponding PointCloud object</returns>
        public static PointCloud FromHandle(IntPtr handle, ShareObject doShare) {
            // A zero handle is rejected before any reference count is touched.
            if (handle == IntPtr.Zero) {
                throw new ArgumentException("handle");
            }

            PointCloud pc = CreateTypedPointCloud(handle);

            // The reference is added only after the typed wrapper has been built, so a handle that
            // the constructor rejects is never shared.
            if (doShare == ShareObject.Yes) {
                ImgLib.ShareObject(handle);
            }

            return pc;
        }

        /// <summary>
        /// Creates a point cloud from an element structure in memory.
        /// </summary>
        /// <param name="buffer">Array of bytes containing the element</param>
        /// <param name="fileFormat"><see cref="FileFormat"/></param>
        /// <typeparam name="T">Point3D(cf,cd,hf,hd,f,d)</typeparam>
        /// <returns>PointCloud</returns>
        public static PointCloud FromMemory<T>(byte[] buffer, FileFormat fileFormat) where T : struct {
            // T only selects the flags. PointTypeToFlags throws ArgumentException for any type
            // other than the six point structs.
            return FromMemory(buffer, PointTypeToFlags<T>(), fileFormat);
        }

        /// <summary>
        /// Creates a point cloud from an element structure in memory.
        /// </summary>
        /// <param name="buffer">Array of bytes containing the element</param>
        /// <param name="flags"><see cref="PointCloudFlags"/></param>
        /// <param name="fileFormat"><see cref="FileFormat"/></param>
        /// <returns>PointCloud</returns>
        public static unsafe PointCloud FromMemory(byte[] buffer, PointCloudFlags flags, FileFormat fileFormat) {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }
            // An empty array is rejected here, since it has no first element to pin.
            if (buffer.Length == 0) {
                throw new ArgumentException("buffer is empty");
            }
            // The array is pinned only while the native call runs. The pointer must not be kept
            // past this block.
            fixed (byte* pBuffer = buffer) {
                return FromMemory((IntPtr)pBuffer, buffer.Length, flags, fileFormat);
            }
        }

        /// <summary>
        /// Creates a point cloud from an element structure in memory.
        /// </summary>
        /// <param name="buffer">Pointer to memory area containing the element data</param>
        /// <param name="bufferSize">size of buffer in bytes</param>
        /// <param name="fileFormat">File format <see cref="FileFormat"/></param>
        /// <typeparam name="T">Point3D(cf,cd,hf,hd,f,d)</typeparam>
        /// <returns>PointCloud</returns>
        public static PointCloud FromMemory<T>(IntPtr buffer, long bufferSize, FileFormat fileFormat) where T : struct {
            return FromMemory(buffer, bufferSize, PointTypeToFlags<T>(), fileFormat);
        }

        /// <summary>
        /// Creates a point cloud from an element structure in memory.
        /// </summary>
        /// <param name="buffer">Pointer to memory area containing the element data</param>
        /// <param name="bufferSize">size of buffer in bytes</param>
        /// <param name="flags"><see cref="PointCloudFlags"/></param>
        /// <param name="fileFormat"><see cref="FileFormat"/></param>
        /// <returns>PointCloud</returns>
        public static PointCloud FromMemory(IntPtr buffer, long bufferSize, PointCloudFlags flags, FileFormat fileFormat) {
            IntPtr pPointCloud;
            // The size is passed to the native side as an unsigned native-width integer.
            int retVal = CVCore3DLib.MemoryToPointCloud(buffer, (UIntPtr)(ulong)bufferSize, (int)flags, fileFormat, out pPointCloud);
            if (retVal < 0) {
                // Unlike most calls here, the error comes from SystemInfo.GetLastError rather than
                // from retVal.
                throw SystemInfo.GetLastError();
            }
            // This is the same dense/sparse choice that CreateTypedPointCloud makes.
            if (IsDense(pPointCloud)) {
                return new DensePointCloud(pPointCloud);
            }
            else {
                return new SparsePointCloud(pPointCloud);
            }
        }

        /// <summary>
        /// For internal use only, Initializes new instance of <see cref="PointCloud"/> class.
        /// </summary>
        /// <param name="handle">Pointer to native CVC3DPointCloud object</param>
        /// <remarks>
        /// Use <see cref="PointCloud.FromHandle"/>
        /// or <see cref="PointCloud.FromComposite"/>
        /// to create a new <see cref="PointCloud"/> instance.
        /// These two static factory construction properly handle the argument and should be
        /// preferred validation instead of  calling the constructor directly.
        /// </remarks>
        protected PointCloud(IntPtr handle)
            : this(handle, UseMemoryPressure.Yes) {
            // This runs after the chained constructor, so a zero handle has already been rejected
            // there.
            if (!CVCoreLib.IsPlaneEnum(handle)) {
                throw new ArgumentException("Given handle is not a point cloud object");
            }
        }

        /// <summary>
        /// With UseMemoryPressure.No, MemoryPressure stays 0 and Dispose removes no pressure.
        /// </summary>
        protected PointCloud(IntPtr handle, UseMemoryPressure useMemoryPressure) {
            if (handle == IntPtr.Zero) {
                throw new ArgumentException("handle");
            }

            // This must come before GuessMemoryPressure, which reads DataType, NumPoints and
            // PointComponents through Handle.
            _handle = new SafeCvbObjectHandle(handle);

            if (useMemoryPressure == UseMemoryPressure.Yes) {
                MemoryPressure = GuessMemoryPressure();
                GC.AddMemoryPressure(MemoryPressure);
            }

            // Planes takes its own shared reference to the same native object. It is disposed
            // together with _handle.
            Planes = PlaneEnumerator.FromHandle(handle, ShareObject.No);
        }

        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>
        /// Pointer to native CVC3DObject instance.
        /// </summary>
        public IntPtr Handle => _handle.NativeHandle;

        /// <summary>
        /// Get a value indicating whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed => _handle.IsInvalid;

        /// <summary>
        /// Frees up any currently allocated resources and marks this instance as disposed.
        /// </summary>
        /// <param name="disposing">
        /// Pass <b>true</b> if this method was called from <see cref="Dispose()"/>.
        /// Pass <b>false</b> if this method was called from the finalizer.
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // This runs on both the Dispose and the finalizer path. The amount removed must equal
            // what the constructor added.
            if (MemoryPressure > 0) {
                GC.RemoveMemoryPressure(MemoryPressure);
            }

            // Managed members are only touched when disposing. On the finalizer path they may
            // already have been finalized.
            if (disposing) {
                _handle.Dispose();
                Planes?.Dispose();
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~PointCloud() {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the this instance.
        /// </summary>
        public void Dispose() {
            try {
                // Listeners are told before the handle is released, so they can still use Handle.
                // Their exceptions are swallowed so that disposal always goes ahead.
                ObjectDisposing?.Invoke(this);
            } catch {
            } // ignore orphant calls to dispose

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns an estimated memory pressure.
        /// </summary>
        internal long MemoryPressure { get; }

        /// <summary>
        /// Returns an estimate of the memory usage of this object.
        /// </summary>
        long GuessMemoryPressure() {
            // try to estimate memory usage
            int numPlanes = 3; // xyz
            if (PointComponents.W != null) {
                numPlanes++;
            }

            // The product becomes long through NumPoints. For example, 1,000,000 points with 4
            // bytes per value give 3 * 4 * 1,000,000 = 12,000,000 bytes, or 16,000,000 with W.
            long size = numPlanes * DataType.BytesPerPixel * NumPoints;

            long confBytes = 0;
            // Confidence uses its own data type, not the cloud's. A 1-byte confidence plane on
            // 1,000,000 points adds 1,000,000 bytes.
            if (PointComponents.Confidence != null) {
                confBytes = NumPoints * PointComponents.Confidence.GetValueOrDefault().DataType.BytesPerPixel;
            }

            return (size + confBytes);
        }

        /// <summary>
        /// Get point cloud layout.
        /// </summary>
        public PointCloudLayout Layout {
            get {
                int layout;
                // The native layout code is cast straight to PointCloudLayout, so the two must
                // share values.
                int retVal = CVCore3DLib.PointCloudAnalyzeLayout(Handle, out layout);
                if (retVal < 0) {
                    throw CvbException.FromCvbResult(retVal, "Error getting point cloud layout");
                }

                return (PointCloudLayout)layout;
            }
        }

        /// <summary>
        /// Get data type used in point cloud.
        /// </summary>
        public DataType DataType {
            get {
                int dt;
                int retVal = CVCore3DLib.PointCloudGetDatatype(Handle, out dt);
                if (retVal < 0) {
                    throw CvbException.FromCvbResult(retVal, "Error getting data type");
                }
                return DataType.FromUnmanagedDescriptor(dt);
            }
        }

        /// <summary>
        /// Get the number of points in a buffer, is width * height of the lattice.
        /// </summary>
        public long NumPoints {
            get {
                long num = 0;
                // Per the summary, for a lattice this is width * height.
                int retVal = CVCore3DLib.PointCloudGetNumPoints(Handle, out num);
                if (retVal < 0) {
                    throw CvbException.FromCvbResult(retVal, "Error getting number of points");
                }
                return num;
            }
        }

        /// <summary>
        /// Get the components of the point cloud as a ComponentsPointer3D structure.
        /// </summary>
        public ComponentsPointer3D PointComponents {
            get {
                IntPtr unmanagedDirX, unmanagedStrideX; // pointer to the start of the memory array
                IntPtr unmanagedDirY, unmanagedStrideY;
                IntPtr unmanagedDirZ, unmanagedStrideZ;
                IntPtr unmanagedDirW, unmanagedStrideW;
                UIntPtr purePointNum;

                // Every access queries the native pointers afresh. They stay valid only as long as
                // this cloud is alive.
                int retVal = CVCore3DLib.PointCloudGetPointComponentsPointers(Handle, out unmanagedDirX, out unmanagedStrideX,
                    out unmanagedDirY, out unmanagedStrideY,
                    out unmanagedDirZ, out unmanagedStrideZ,
                    out unmanagedDirW, out unmanagedStrideW,
                    out purePointNum);
                if (retVal < 0) {
                    throw CvbException.FromCvbResult(retVal, "Error getting point components");
                }

                // X, Y, Z and W all use the cloud's data type.
                DataType dataTypeOfCloud = DataType;
                LinearPlaneAccess1D? dPointerW = null;
                // A zero W pointer means the cloud has no W plane, so W stays null.
                if (unmanagedDirW != IntPtr.Zero) {
                    dPointerW = new LinearPlaneAccess1D(unmanagedDirW, unmanagedStrideW, dataTypeOfCloud);
                }

                LinearPlaneAccess1D? dPointerConfidence = null;
                // A failed confidence query means there is no confidence plane. It is not raised
                // as an error.
                if (TryGetConfidencePlane(out LinearPlaneAccess1D dPointerConfPixInterp)) {
                    dPointerConfidence = dPointerConfPixInterp;
                }

                return new ComponentsPointer3D(new LinearPlaneAccess1D(unmanagedDirX, unmanagedStrideX, dataTypeOfCloud),
                    new LinearPlaneAccess1D(unmanagedDirY, unmanagedStrideY, dataTypeOfCloud),
                    new LinearPlaneAccess1D(unmanagedDirZ, unmanagedStrideZ, dataTypeOfCloud),
                    dPointerW, dPointerConfidence);
            }
        }

        private bool TryGetConfidencePlane(out LinearPlaneAccess1D confidencePointer) {
            // The confidence plane reports its own data type in confDT.
            int result = CVCore3DLib.PointCloudGetPointsConfidencePointer(Handle, out IntPtr unmanagedDirConfPixInterp, out IntPtr unmanagedStrideConfPixInterp, out int confDT);
            if (result < 0) {
                confidencePointer = default(LinearPlaneAccess1D);
                return false;
            }
            confidencePointer = new LinearPlaneAccess1D(unmanagedDirConfPixInterp, unmanagedStrideConfPixInterp, DataType.FromUnmanagedDescriptor(confDT));
            return true;
        }

        /// <summary>
        /// Get the planes as a <see cref="PlaneEnumerator"/> object.
        /// </summary>
        public PlaneEnumerator Planes {
            get;
            private set;
        }

        /// <summary>
        /// Creates a deep copy of the point cloud, with a new contained image and buffer of planes.
        /// </summary>
        /// <returns></returns>
        public PointCloud Clone() {
            IntPtr handle;
            // The duplicate is an independent native object. The returned wrapper must be disposed
            // separately from this one.
            int retVal = CVCore3DLib.CreateDuplicatePointCloud(Handle, out handle);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error duplicating point cloud");
            }

            return CreateTypedPointCloud(handle);
        }

        /// <summary>
        /// This method overloads the <see cref="ICloneable.Clone"/> since C# doesn't allows changing return types.
        /// See <see cref="Clone()"/> for more details.
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Each type maps to one flag set. The d variants add Double, and the f variants leave it
        /// out.
        /// </summary>
        internal static PointCloudFlags PointTypeToFlags<T>() where T : struct {
            if (typeof(T) == typeof(Point3Df)) {
                return PointCloudFlags.Float;
            } else if (typeof(T) == typeof(Point3Dd)) {
                return PointCloudFlags.Double;
            } else if (typeof(T) == typeof(Point3Dcf)) {
                return PointCloudFlags.XYZConfidence;
            } else if (typeof(T) == typeof(Point3Dcd)) {
                return PointCloudFlags.Double | PointCloudFlags.XYZConfidence;
            } else if (typeof(T) == typeof(Point3Dhf)) {
                return PointCloudFlags.XYZW;
            } else if (typeof(T) == typeof(Point3Dhd)) {
                return PointCloudFlags.Double | PointCloudFlags.XYZW;
            } else {
                throw new ArgumentException("T must be one of the Evtetix.Cvb.Point3D types");
            }
        }

        #region Enumeration

        /// <summary>
        /// Unlike PointTypeToFlags, an unsupported T gives an empty sequence instead of throwing.
        /// Each cast is valid because T equals the matched type.
        /// </summary>
        public IEnumerable<T> TryEnumeratePointsAs<T>() where T : struct {
            Type t = typeof(T);
            if (t == typeof(Point3Dd)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Dd();
            } else if (t == typeof(Point3Df)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Df();
            } else if (t == typeof(Point3Dhd)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Dhd();
            } else if (t == typeof(Point3Dhf)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Dhf();
            } else if (t == typeof(Point3Dcd)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Dcd();
            } else if (t == typeof(Point3Dcf)) {
                return (IEnumerable<T>)TryEnumeratePointsAsPoint3Dcf();
            }

            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// This is an iterator. The native pointer is fetched when enumeration starts, not when the
        /// method is called, and again for every new enumeration.
        /// </summary>
        private IEnumerable<Point3Dd> TryEnumeratePointsAsPoint3Dd() {
            CVCore3DLib.PointCloudGetPointDsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3D(pPoints, i);
            }
        }

        private IEnumerable<Point3Df> TryEnumeratePointsAsPoint3Df() {
            CVCore3DLib.PointCloudGetPointFsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3F(pPoints, i);
            }
        }

        private IEnumerable<Point3Dcd> TryEnumeratePointsAsPoint3Dcd() {
            CVCore3DLib.PointCloudGetPointCDsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3cd(pPoints, i);
            }
        }

        private IEnumerable<Point3Dcf> TryEnumeratePointsAsPoint3Dcf() {
            CVCore3DLib.PointCloudGetPointCFsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3cf(pPoints, i);
            }
        }

        private IEnumerable<Point3Dhd> TryEnumeratePointsAsPoint3Dhd() {
            CVCore3DLib.PointCloudGetPointHDsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3HD(pPoints, i);
            }
        }

        private IEnumerable<Point3Dhf> TryEnumeratePointsAsPoint3Dhf() {
            CVCore3DLib.PointCloudGetPointHFsPointer(Handle, out IntPtr pPoints, out UIntPtr num);
            ulong numPoints = num.ToUInt64();
            for (ulong i = 0; i < numPoints; i++) {
                yield return GetAsP3HF(pPoints, i);
            }
        }
        #endregion
        
        #region Internal Utility

        /// <summary>
        /// Every factory and every operation that yields a new cloud goes through this, so the
        /// dense/sparse choice is made in one place.
        /// </summary>
        internal static PointCloud CreateTypedPointCloud(IntPtr handle) {
            if (IsDense(handle)) {
                return new DensePointCloud(handle);
            } else {
                return new SparsePointCloud(handle);
            }
        }

        internal static bool IsDense(IntPtr handle) {
            // Any negative result, not just one specific error, makes the cloud count as sparse.
            // Width and height are discarded.
            return CVCore3DLib.PointCloudGetLatticeSize(handle, out int width, out int height) >= 0;
        }

        #endregion
    }

    /// <summary>
    /// Extension class for <see cref="PointCloud"/> allow various calculations, clipping and other operations on the point cloud.
    /// </summary>
    public static class PointCloudExtensions {
        /// <summary>
        /// Compute the smallest cuboid that fits the point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <returns>A <see cref="Cuboid"/> in camera coordinates.</returns>
        public static Cuboid CalculateBoundingBox(this PointCloud pc) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // The cuboid is in camera coordinates.
            int retVal = CVCore3DLib.PointCloudCalculateBoundingBox(pc.Handle, out Cuboid cuboidDimensions);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error calculating bounding box");
            }

            return cuboidDimensions;
        }

        /// <summary>
        /// Calculates the point cloud's center of gravity.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        public static Point3Dd CalculateCenterOfGravity(this PointCloud pc) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            int retVal = CVCore3DLib.PointCloudCalculateCenterOfGravity(pc.Handle, out Point3Dd center);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error calculating center of gravity");
            }
            return center;
        }

        /// <summary>
        /// Calculates the covariance matrix of a point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        public static unsafe Matrix3D CalculateCovarianceMatrix(this PointCloud pc) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            Matrix3D resultingMatrix = new Matrix3D();
            int retVal;
            // resultingMatrix is a local, so its address stays fixed without pinning while the
            // native call writes into it.
            Matrix3D* pResultingMatrix = &resultingMatrix;

            retVal = CVCore3DLib.PointCloudCalculateCovarianceMatrix(pc.Handle, (IntPtr)pResultingMatrix);

            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error calculating covariance matrix");
            }

            return resultingMatrix;
        }

        /// <summary>
        /// Uses the least-squares method to fit a plane through the point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        public static Geometry3D.Plane FitPlane(this PointCloud pc) {
            // The whole bounding box is used as the AOI, so every point is considered. A null pc
            // is rejected inside CalculateBoundingBox.
            return FitPlane(pc, CalculateBoundingBox(pc));
        }

        /// <summary>
        /// Uses the least-squares method to fit a plane through the point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="aoi">AOI in which to search for a plane.</param>
        public static Geometry3D.Plane FitPlane(this PointCloud pc, Cuboid aoi) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            int retVal = CVCore3DLib.PointCloudCalculatePlaneFromCuboid(pc.Handle, ref aoi, out Geometry3D.Plane result);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal);
            }

            return result;
        }

        /// <summary>
        /// Cuts off a part of the point cloud.
        /// </summary>
        /// <remarks>
        /// Note that Cvb.Geometry3D.Cuboid is defined in camera coordinates!
        /// </remarks>
        /// <param name="pc">PointCloud.</param>
        /// <param name="clipBox">Specifies the clipbox in camera coordinates.</param>
        public static PointCloud Crop(this PointCloud pc, Cuboid clipBox) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // Cropping returns a new native cloud, and this one stays unchanged.
            int retVal = CVCore3DLib.CreateCroppedPointCloud(pc.Handle, ref clipBox, out IntPtr pResultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating cropped point cloud");
            }

            return PointCloud.CreateTypedPointCloud(pResultPointCloud);
        }

        /// <summary>
        /// Modifies the point cloud in a way that only points are retained that would occur in a real-world camera's view frustum.
        /// </summary>
        /// <remarks>
        /// A new point cloud as a copy of the current one will be allocated using the Cvb.Geometry3D.Cuboid as the maximum allocation size.
        /// An enclosing view frustum is calculated, where the apex rests in the middle of an XY-plane of the cuboid.
        /// The aspect ratio of the pyramid section is theta/phi.
        /// The smallest XY-cross section is completely covered by the view frustum, the biggest XY-cross section will reach the maximum values in X and Y of the cuboid.
        /// \n
        /// Note that Cvb.Geometry3D.Cuboid is defined in camera coordinates!
        /// </remarks>
        /// <param name="pc">PointCloud.</param>
        /// <param name="clipBox">Specifies the clipbox in camera coordinates.</param>
        /// <param name="theta">Angle of the pyramid section along X.</param>
        /// <param name="phi">Angle of the pyramid section along Y.</param>
        public static PointCloud FrustumCrop(this PointCloud pc, Cuboid clipBox, Angle theta, Angle phi) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // The angles are passed to the native side in degrees.
            int retVal = CVCore3DLib.CreateFrustumCroppedPointCloud(pc.Handle, ref clipBox, theta.Deg, phi.Deg, out IntPtr pResultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating frustum cropped point cloud");
            }
            return PointCloud.CreateTypedPointCloud(pResultPointCloud);
        }

        /// <summary>
        /// Crop outside or within the given plane between a threshold range
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="plane">Plane that is used for cropping</param>
        /// <param name="range">-mm .. +mm</param>
        /// <param name="cropRange">Keep outside or within the plane range</param>
        public static PointCloud PlaneCrop(this PointCloud pc, Geometry3D.Plane plane, ValueRange<double> range, CropRange cropRange) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // The Range constructor throws ArgumentOutOfRangeException when range.Min > range.Max,
            // before any native call.
            Range nativeRange = new Range(range.Min, range.Max);

            int retVal = CVCore3DLib.CVC3DCreatePlaneCroppedPointCloud(pc.Handle, in plane, in nativeRange, (int)cropRange, out IntPtr resultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating point cloud cropped beyond plane");
            }
            return PointCloud.CreateTypedPointCloud(resultPointCloud);
        }

        /// <summary>
        /// Crop above or below the plane with a threshold in mm
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="plane">Plane that is used for cropping</param>
        /// <param name="threshold">Threshold in mm</param>
        /// <param name="cropBelowAbove">Direction. Keep below or above the plane</param>
        public static PointCloud PlaneCrop(this PointCloud pc, Geometry3D.Plane plane, double threshold, CropDirection cropBelowAbove = CropDirection.Below) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // make sure the normal always points upwards, so that below/above works relative to the plane direction
            Geometry3D.Plane normalizedPlane = plane;
            // A near-vertical plane returns an unchanged copy, and threshold and direction are
            // ignored. The caller still owns a new cloud.
            if (Math.Abs(plane.Normal.Z) < 1e-7) {
                // plane is vertical. The user likely wants to cut off a vertical wall at a certain offset (normal x and y)
                return pc.Clone();
            }

            // Negating the normal and the distance together describes the same plane. For example,
            // normal (0,0,-1) with distance -5 becomes (0,0,1) with 5.
            if (plane.Normal.Z < 0) {
                normalizedPlane.Normal = new Point3Dd(-plane.Normal.X, -plane.Normal.Y, -plane.Normal.Z);
                normalizedPlane.DistanceToOrigin = -plane.DistanceToOrigin;
            }

            // With threshold 2, Below gives [double.MinValue, 2] and Above gives [-2,
            // double.MaxValue]. Both go in with CropWithinRange.
            ValueRange<double> range = new ValueRange<double>(double.MinValue, threshold); // keep below
            if (cropBelowAbove == CropDirection.Above) {
                range.Min = -threshold;
                range.Max = double.MaxValue;
            }

            return pc.PlaneCrop(normalizedPlane, range, CropRange.CropWithinRange);
        }

        /// <summary>
        /// Downsamples by a given integer factor.
        /// </summary>
        /// <remarks>
        /// A new point cloud downsampled by a given integer factor will be allocated, the amount of points are reduced by a factor of ((width * height) / amount).
        /// </remarks>
        /// <param name="pc">PointCloud.</param>
        /// <param name="factor">Downsampling factor.</param>
        public static PointCloud DownsampleByFactor(this PointCloud pc, int factor) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // The second argument picks the downsampling method: 0 here and 1 in
            // DownsampleRandomly.
            int retVal = CVCore3DLib.CreateDownsampledPointCloud(pc.Handle, 0, factor, out IntPtr resultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating downsampled point cloud");
            }
            return PointCloud.CreateTypedPointCloud(resultPointCloud);
        }

        /// <summary>
        /// Downsamples by taking points randomly.
        /// </summary>
        /// <remarks>
        /// A new point cloud downsampled by taking points at random will be allocated, the amount of points in it are specified by using the proper, relative parameter.
        /// </remarks>
        /// <param name="pc">PointCloud.</param>
        /// <param name="amount">Indicates the random amount of points to take.</param>
        public static PointCloud DownsampleRandomly(this PointCloud pc, int amount) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            int retVal = CVCore3DLib.CreateDownsampledPointCloud(pc.Handle, 1, amount, out IntPtr resultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating downsampled point cloud");
            }
            return PointCloud.CreateTypedPointCloud(resultPointCloud);
        }

        /// <summary>
        /// Scales all points in the point cloud by supplied factors.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="factors">X, Y and Z factors.</param>
        public static PointCloud Scale(this PointCloud pc, Factors3D factors) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // The factors are passed by value.
            int retVal = CVCore3DLib.CreateScaledPointCloud(pc.Handle, factors, out IntPtr resultPointCloud);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating scaled point cloud");
            }
            return PointCloud.CreateTypedPointCloud(resultPointCloud);
        }

        /// <summary>
        /// This method creates a range map from a point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="xRange">Range of X values that is taken.</param>
        /// <param name="yRange">Rnage of Y values that is taken.</param>
        /// <param name="targetSize">Size of the target range map</param>
        /// <param name="backgroundValue">Value used for points in the target that do not get hit.</param>
        /// <returns>Image containing the rangemap.</returns>
        public static Image ToRangeMap(this PointCloud pc, ValueRange<double> xRange, ValueRange<double> yRange, Size2D targetSize, double backgroundValue) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }
            // A null pc is checked here as well, before the size is unpacked.
            return ToRangeMap(pc, xRange, yRange, targetSize.Width, targetSize.Height, backgroundValue);
        }

        /// <summary>
        /// This method creates a range map from a point cloud.
        /// </summary>
        /// <param name="pc">PointCloud.</param>
        /// <param name="xRange">Range of X values that is taken.</param>
        /// <param name="yRange">Rnage of Y values that is taken.</param>
        /// <param name="targetWidth">Width of the target range map</param>
        /// <param name="targetHeight">Height of the target range map</param>
        /// <param name="backgroundValue">Value used for points in the target that do not get hit.</param>
        /// <returns>Image containing the rangemap.</returns>
        public static Image ToRangeMap(this PointCloud pc, ValueRange<double> xRange, ValueRange<double> yRange, int targetWidth, int targetHeight, double backgroundValue) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }

            // Each Range throws ArgumentOutOfRangeException when its Min > Max.
            int retVal = CVCore3DLib.CreateRangeMapFromPointCloud(pc.Handle, new Range(xRange.Min, xRange.Max), new Range(yRange.Min, yRange.Max), targetWidth, targetHeight, backgroundValue, out IntPtr ptrTargetImage);
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error creating range map");
            }
            // The new native image is handed to Image.FromHandle.
            return Image.FromHandle(ptrTargetImage);
        }

        /// <summary>
        /// Save a PointCloud to file
        /// </summary>
        /// <remarks>
        /// The extension of fileName will identify the file format.
        /// The PLY or STL files will be saved in ASCII (text) format.
        /// </remarks>
        /// <param name="pc">PointCloud object</param>
        /// <param name="fileName">filename with extension: Supported file formats (*.ply, *.cvb3d, *.cvb3da, *.stl)</param>
        public static void Save(this PointCloud pc, String fileName) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }
            // The public overload always saves with Float flags. The flags overload has no access
            // modifier, so it is private.
            pc.Save(fileName, PointCloudFlags.Float);
        }

        /// <summary>
        /// Save a PointCloud as CVB3D file
        /// </summary>
        /// <remarks>
        /// The extension of fileName will identify the file format.
        /// The PLY or STL files will be saved in ASCII (text) format.
        /// </remarks>
        /// <param name="pc">PointCloud object</param>
        /// <param name="fileName">filename with extension: Supported file formats (*.ply, *.cvb3d, *.cvb3da, *.stl)</param>
        /// <param name="flags"><see cref="PointCloudFlags"/></param>
        static void Save(this PointCloud pc, String fileName, PointCloudFlags flags) {
            if (pc == null) {
                throw new ArgumentNullException("pc");
            }
            // Only null is checked here. An empty name goes on to the native call.
            if (fileName == null) {
                throw new ArgumentNullException("fileName");
            }

            int retVal = StringUtilities.UnmanagedStringCall(() => CVCore3DLib.WriteFileW(pc.Handle, (int)flags, fileName),
                                                             () => CVCore3DLib.WriteFile(pc.Handle, (int)flags, fileName));
            if (retVal < 0) {
                throw CvbException.FromCvbResult(retVal, "Error saving point cloud");
            }
        }

        /// <summary>
        /// Serializes a point cloud.
        /// </summary>
        /// <param name="pc">PointCloud object</param>
        /// <param name="buffer">IntPtr to the allocated area in which the element is created.</param>
        /// <param name="bufferSize">Size of buffer.</param>
        /// <param name="flags"><see cref="PointCloudFlags"/></param>
        /// <param name="fileFormat">File format <see cref="FileFormat"/></param>
        public static void ToMemory(this PointCloud pc, IntPtr buffer, long bufferSize, PointCloudFlags flags, FileFormat fileFormat) {
            // bufferSize must cover the serialized cloud. Errors come from
            // SystemInfo.GetLastError.
            int retVal = CVCore3DLib.PointCloudToMemory(pc.Handle, (int)flags, fileFormat, buffer, (UIntPtr)(ulong)bufferSize);
            if (retVal < 0) {
                throw SystemInfo.GetLastError();
            }
        }
        /// <summary>
        /// Defines the cropping direction in any form of a plane cropping filter.
        /// </summary>
        public enum CropDirection {
            /// <summary>
            /// Crop below the plane
            /// </summary>
            Below,

            /// <summary>
            /// Crop above the plane
            /// </summary>
            Above,
        }

        /// <summary>
        /// Defines the cropping range in any form of a plane cropping filter.
        /// </summary>
        public enum CropRange {
            /// <summary>
            /// Points are removed within the threshold range. All outer points are kept.
            /// </summary>
            CropWithinRange,

            /// <summary>
            /// Points are removed outside the threshold range. All inner points are kept.
            /// </summary>
            CropOutsideRange
        }
    }
}
