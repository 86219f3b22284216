/*
 * Wraps the native registry database handle and exposes its links and bindings as collections. It
 * also provides helpers that open or find XML file objects and read the native last-error text.
 * The constructor opens the database and builds both collections around this instance, so
 * collections and registry objects reach native calls through Handle. After disposal the file
 * lookups throw ObjectDisposedException.
 */
using Evtetix.Cvb;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Text;

namespace EditBindings
{
    class Registry : INativeHandle, IDisposable
    {
        private readonly SafeCvbObjectHandle _handle;
        public Registry()
        {
            // A zero pointer means the database could not be opened; the collections are only
            // created once the handle is valid.
            var ptr = CVRegistryLib.CVROpenDatabase();
            if (ptr == IntPtr.Zero)
                throw new Exception("Error opening database");
            _handle = new SafeCvbObjectHandle(ptr);
            Links = new LinkCollection(this);
            Bindings = new BindingCollection(this);
        }

        public event NativeHandleEventDelegate ObjectDisposing;
        public IntPtr Handle => _handle.NativeHandle;
        public bool IsDisposed => _handle.IsInvalid;

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _handle.Dispose();
        }

        /// <summary>Finalizer</summary>
        ~Registry()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Subscribers are notified before the handle is released, and any exception they throw
            // is swallowed so disposal still proceeds.
            try { ObjectDisposing?.Invoke(this); }
            catch { }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public RegistryObjectCollection<Link> Links {
            get;
        }
        public RegistryObjectCollection<Binding> Bindings {
            get;
        }

        public File GetFileFromPath(string path)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Registry");
            // Only a non-empty path ending in ".xml" is passed on. The check is case-sensitive, so
            // "cam.XML" is rejected.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            else if (!path.EndsWith(".xml"))
                throw new ArgumentException("Given file is not an .xml file", nameof(path));

            // The native call receives the path and its length in characters; a zero pointer is
            // reported with the last error text.
            var file = CVRegistryLib.CVRCreateOrOpenGenApiXMLFileFromFile(Handle, path, new IntPtr(path.Length));
            if (file == IntPtr.Zero)
                throw new Exception("Error getting file from registry: " + GetLastError());
            return new File(file);
        }

        public File GetFileFromID(string fileID)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Registry");
            if (string.IsNullOrEmpty(fileID))
                throw new ArgumentNullException(nameof(fileID));
            // RegistryObject.File calls this on every access, so each read returns a new File
            // around the handle found for the id.
            var file = CVRegistryLib.CVRFindFileForID(Handle, fileID, new IntPtr(fileID.Length));
            if (file == IntPtr.Zero)
                throw new Exception("Error finding file for ID: " + GetLastError());
            return new File(file);
        }

        /// <summary>
        /// Returns the string that is used to write the device version into the registry
        /// This includes the DeviceVersion Property as well as the DeviceManufacturerInfo property.
        /// </summary>
        public static string GetDeviceVersionString(Evtetix.Cvb.Driver.DiscoveryInformation device)
        {
            // We need a device opened as the GenApi driver doesn't work with a socket.
            using (var d = DeviceFactory.Open(device, AcquisitionStack.PreferVin))
            {
                var devNodeMap = d.NodeMaps["Device"];
                if (!devNodeMap.TryGetValue("DeviceVersion", out Evtetix.Cvb.GenApi.StringNode version))
                    throw new Exception("Error getting device version from device");
                // DeviceVersion is required and DeviceManufacturerInfo is optional. For example,
                // version "2.1\n" without manufacturer info yields "2.1:", with the newline
                // removed and the colon kept.
                var deviceManufacturerInfo = devNodeMap.TryGetValue("DeviceManufacturerInfo", out Evtetix.Cvb.GenApi.StringNode manufacturerInfo) ? manufacturerInfo.Value : "" ;
                return version.Value.Replace("\n", "") + ":" + deviceManufacturerInfo;
            }
        }

        public static string GetLastError()
        {
            // Two-call pattern: the first call with no buffer reports the required length, and the
            // second fills a buffer one larger.
            CVRegistryLib.CVRGetLastErrorString(IntPtr.Zero, out var reqLength);
            var sb = new StringBuilder(reqLength.ToInt32() + 1);
            CVRegistryLib.CVRGetLastErrorString(sb, ref reqLength);
            return sb.ToString();
        }
    }
}
