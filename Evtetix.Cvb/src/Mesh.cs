using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Polygon-based 3D surface data, for example obtained from a sparse stereo matcher using
    /// Delaunay triangulation.
    /// </summary>
    public partial class Mesh<T> : INativeHandle, IDisposable where T : struct
    {
        #region Fields

        /// <summary>
        /// The mesh owns this sparse cloud. Handle, IsDisposed and point access all go through it,
        /// so it must be assigned before anything reads Handle.
        /// </summary>
        private readonly SparsePointCloud _pointCloud;
        /// <summary>
        /// Native polygon table. Each entry is a UInt32 vertex count followed by that many UInt32
        /// indices into the cloud's points.
        /// </summary>
        private readonly UIntPtr _polygonTablePtr;

        #endregion

        #region Static

        /// <summary>
        /// Load a mesh from a file.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <returns>A mesh object if the file could be read.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="file"/> is null.</exception>
        /// <exception cref="CvbException">Any other error.</exception>
        public static Mesh<T> FromFile(string file)
        {
            // An empty path is rejected like null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(file)) throw new ArgumentNullException("file");
            // The generic point type is turned into layout flags so the native loader builds a
            // cloud whose points match T.
            var type = PointCloud.PointTypeToFlags<T>();
            IntPtr pointCloud;
            var result = CVCore3DLib.LoadFile(file, (int)type, out pointCloud);
            if (result < 0) throw SystemInfo.GetLastError();
            return new Mesh<T>(pointCloud);
        }

        /// <summary>
        /// Wrap a native handle in a Mesh object. 
        /// </summary>
        /// <param name="handle">Native handle.</param>
        /// <returns>Mesh object.</returns>
        /// <exception cref="ArgumentException"><paramref name="handle"/> is not a valid point cloud handle.</exception>
        public static Mesh<T> FromHandle(IntPtr handle)
        {
            return new Mesh<T>(handle);
        }

        #endregion

        internal Mesh(IntPtr pcHandle)
        {
            // Validation happens before wrapping, so a zero or dense handle never ends up owned by
            // a SparsePointCloud.
            if (pcHandle == IntPtr.Zero) throw new ArgumentException("Invalid point cloud handle", "pcHandle");
            if (PointCloud.IsDense(pcHandle)) throw new ArgumentException("Dense point clouds do not support meshes.");
            _pointCloud = new SparsePointCloud(pcHandle);
            long num;
            // This reads Handle, which needs _pointCloud to be set already. The table is fetched
            // once, so NumPolygons stays fixed for the life of the mesh.
            var result = CVCore3DLib.GetPointCloudPolygonTable(Handle, out _polygonTablePtr, out num);
            if (result < 0) throw SystemInfo.GetLastError();
            NumPolygons = num;
        }

        ~Mesh()
        {
            Dispose(false);
        }

        #region Public Properties

        /// <summary>
        /// Number of Polygons
        /// </summary>
        public long NumPolygons { get; }

        #endregion

        #region IHasDisposeNotification

        /// <summary>
        /// Object is getting disposed.
        /// </summary>
        public event NativeHandleEventDelegate ObjectDisposing;

        /// <summary>Frees native ressources.</summary>
        /// <param name="disposing">True, if called from Dispose() function; false, if called from destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer path releases nothing here. The cloud is only disposed through an
            // explicit Dispose().
            if (false == disposing) return;
            _pointCloud.Dispose();
        }

        /// <summary>
        /// Dispose to release resources
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Subscribers are notified while the cloud is still alive, so they can still use
                // Handle.
                if (null != ObjectDisposing) ObjectDisposing(this);
            }
            catch
            {
                // doing this because we should not throw exceptions in this function
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region INativeHandle

        /// <summary>
        /// Native handle.
        /// </summary>
        public IntPtr Handle { get { return _pointCloud.Handle; } }

        /// <summary>
        /// Determines, if this object is disposed.
        /// </summary>
        public bool IsDisposed { get { return _pointCloud.IsDisposed; } }

        #endregion

        /// <summary>
        /// Try to enumerate points of this point cloud as specified type.
        /// </summary>
        /// <typeparam name="PointType">Target data type.</typeparam>
        /// <returns>Enumerable collection of this point cloud's points.</returns>
        /// <exception cref="ObjectDisposedException">This object is disposed.</exception>
        public IEnumerable<PointType> TryGetPointsAs<PointType>() where PointType : struct
        {
            return _pointCloud.TryEnumeratePointsAs<PointType>();
        }

        /// <summary>
        /// Enumerate polygon indices.
        /// </summary>
        /// <returns>Enumerable collection of polygon indices.</returns>
        /// <exception cref="ObjectDisposedException">This object is disposed.</exception>
        public IEnumerable<int[]> GetPolygonIndices()
        {
            // Each call returns a new enumerator that starts at the first table entry.
            return new IndicesEnumerator(_polygonTablePtr, NumPolygons);
        }

        private sealed partial class IndicesEnumerator : IEnumerator<int[]>, IEnumerable<int[]>
        {
            public unsafe IndicesEnumerator(UIntPtr tablePtr, long numPolygons)
            {
                _tablePtrBase = (UInt32*)tablePtr;
                _tablePtrCurrent = _tablePtrBase;
                _numPolygons = numPolygons;
            }

            private readonly unsafe UInt32* _tablePtrBase;

            private unsafe UInt32* _tablePtrCurrent;

            private readonly long _numPolygons;

            private long _currentPolygonIndex;

            public unsafe int[] Current
            {
                get
                {
                    // The first UInt32 of an entry is the vertex count n, and the n indices follow
                    // it. For example, the entry 3,4,7,9 yields {4,7,9}. Every read of Current
                    // allocates a new array.
                    var numIndices = *_tablePtrCurrent;
                    var current = new int[numIndices];
                    for (long i = 0; i < numIndices; i++)
                        current[i] = (int)*(_tablePtrCurrent + 1 + i);
                    return current;
                }
            }
            object System.Collections.IEnumerator.Current { get { return Current; } }

            public unsafe void Reset()
            {
                // Resetting rewinds both the pointer and the polygon counter to the first entry.
                _tablePtrCurrent = _tablePtrBase;
                _currentPolygonIndex = 0;
            }

            public void Dispose()
            {
            }

            public IEnumerator<int[]> GetEnumerator()
            {
                // Returns itself, so two foreach loops over the same instance share one position.
                return this;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this;
            }
        }

        /// <summary>
        /// Enumerate polygons of this mesh.
        /// </summary>
        /// <returns>Enumerable collection of polygons.</returns>
        /// <exception cref="ObjectDisposedException">This object is disposed.</exception>
        public IEnumerable<Polygon3D<T>> GetPolygons()
        {
            // This is an iterator, so nothing runs until it is enumerated. Each enumeration
            // restarts from the start of the table.
            var tablePtr = _polygonTablePtr;
            for (var i = 0; i < NumPolygons; i++)
            {
                // The polygon is built before the pointer advances, because GetCurrentPolygon
                // reads the entry the pointer is on now.
                var polygon = GetCurrentPolygon(tablePtr, _pointCloud.GetComponentsPointer3D<T>());
                // Skips the count slot plus that entry's indices to reach the next entry.
                tablePtr = IncrementTablePtr(tablePtr);
                yield return polygon;
            }
        }

        private Polygon3D<T> GetCurrentPolygon(UIntPtr tablePtr, SparseComponentsPointer3D<T> pointComponents)
        {
            unsafe
            {
                var polygonTable = (UInt32*)tablePtr;
                // The vertex count of this entry sets the size of the returned polygon.
                var numIndices = *polygonTable;
                var points = new T[numIndices];
                for (var i = 0; i < numIndices; i++)
                {
                    // The offset of one skips the count slot at the front of the entry.
                    var pointIndex = polygonTable[i + 1];
                    points[i] = pointComponents[(int)pointIndex];
                }
                return new Polygon3D<T>(points);
            }
        }

        /// <summary>
        /// This function provides a fast, simple method to convert a raster mesh into a dense point cloud that can
        /// be used for visualization when the raster mesh cloud is not suitable.
        /// This could be, for example, since no viewer exists for 4D raster or mesh point clouds, so the raster point
        /// cloud needs to be reduced to viewable dimensions.
        /// </summary>
        /// <param name="cameraRotation">Viewing direction.</param>
        /// <param name="cameraTranslation">Viewing position.</param>
        /// <param name="denseCloud">Target Dense Point Cloud.</param>
        public void RasterToDensePointCloud(
            Matrix3D cameraRotation, Point3Dd cameraTranslation, DensePointCloud denseCloud)
        {
            // The target cloud is checked before any native call.
            if (denseCloud == null) throw new ArgumentNullException("denseCloud");
            unsafe
            {
                // Points at this method's own copy of the matrix, which is only valid for the
                // duration of the native call below.
                var ptr = (IntPtr)(&cameraRotation);

                // IntPtr.Zero can serve as the last parameter because an IHasComponentsPointer implementation will be
                // left unused when the target cloud is dense; hence the method won't try to handle the last parameter
                var result = CVCore3DLib.RasterMeshToDensePointCloud(Handle, ptr, ref cameraTranslation, IntPtr.Zero, denseCloud.Handle);
                if (result < 0) throw SystemInfo.GetLastError();
            }
        }

        /// <summary>
        /// This function provides a fast, simple method to convert a raster mesh into a dense point cloud that can
        /// be used for visualization when the raster mesh cloud is not suitable.
        /// This could be, for example, since no viewer exists for 4D raster or mesh point clouds, so the raster point
        /// cloud needs to be reduced to viewable dimensions.
        /// </summary>
        /// <param name="cameraRotation">Viewing direction.</param>
        /// <param name="cameraTranslation">Viewing position.</param>
        /// <param name="xResIncrement">In each dimension, this value is the distance in pixels between the
        /// tail and head positions in the input raster cloud.</param>
        /// <param name="yResIncrement">In each dimension, this value is the distance in pixels between the
        /// tail and head positions in the input raster cloud.</param>
        /// <returns>Dense point cloud.</returns>
        public DensePointCloud RasterToDensePointCloud(Matrix3D cameraRotation, Point3Dd cameraTranslation, double xResIncrement, double yResIncrement)
        {
            unsafe
            {
                var ptr = (IntPtr)(&cameraRotation);

                IntPtr handle;
                // The returned native handle is wrapped right away, so the new DensePointCloud
                // owns it.
                var result = CVCore3DLib.CreateRasterMeshToDensePointCloud(Handle, ptr, ref cameraTranslation, xResIncrement, yResIncrement, IntPtr.Zero, out handle);
                if (result < 0) throw SystemInfo.GetLastError();
                return new DensePointCloud(handle);
            }
        }
    }
}
