using System;
using Cvb;

namespace CSMultiCam
{
    /// <summary>
    /// GenICamUtil depends on <see cref="GenApi"/> and <see cref="Driver"/> classes.
    /// </summary>
    static class GenICamUtil
    {
        /// <summary>
        /// Transportation Layer the camera is associated with. 'TransportLayerType' assigned by the camera
        /// manufacturer. Typically, the value is determined by the camera manufacturer. 
        /// </summary>
        public enum TL_TYPE
        {
            TL_UNKNOWN = 0,
            TL_GIGE_VISION = 1,
            TL_USB3_VISION = 2,
            TL_AV_IIDC = 3
        }

        /// <summary>
        /// Gets the GenTL Producer compliant transportation Layer type of an interface that has established a device connection. 
        /// This value is provided by '<see cref="TL_TYPE"/>.'
        /// </summary>
        /// <param name="img"></param>
        /// <returns><see cref="TL_TYPE"/></returns>
        public static TL_TYPE GetTLType(SharedImg img)
        {
            string sTLType;
            // Any failure to read the name, or a name not in this list, maps to TL_UNKNOWN.
            if (GetTLTypeName(img, out sTLType))
            {
                if (sTLType == "GEV")
                {
                    return TL_TYPE.TL_GIGE_VISION;
                }
                if (sTLType == "USB3Vision")
                {
                    return TL_TYPE.TL_USB3_VISION;
                }
                if (sTLType == "IIDC")
                {
                    return TL_TYPE.TL_AV_IIDC;
                }
            }
            return TL_TYPE.TL_UNKNOWN;
        }

        /// <summary>
        /// Obtains the GenApi node associated to the specified nodemap and node name.
		/// The method should use when the application needs to access a device feature that is not already supported by the current implementation.
        /// The available feature names are defined by the camera manufacturer (See camera specifications).
        /// </summary>
        /// <param name="map">The GenApi nodemap.</param>
        /// <param name="nodeName">The name of the node to retrieve.</param>
        /// <returns>A <see cref="SharedNode"/> object if successful or <see langword="null"/>.</returns>
        internal static SharedNode GetNode(SharedNodeMap map, string nodeName)
        {
            SharedNode node = null;
            // On failure node remains null, which callers treat as "node not found".
            GenApi.NMGetNode(map, nodeName, out node);
            return node;
		}

        /// <summary>
        /// Gets a string value of the GenICam 'TLType' Feature (device's control of the device)
        /// This value is provided by '<see cref="Driver.IDeviceControl"/>
        /// </summary>
        /// <param name="img"></param>
        /// <param name="sTLType"></param>
        /// <returns><see langword="true"/> if successful in establishing a device connection.</returns>
        public static unsafe bool GetTLTypeName(SharedImg img, out string sTLType)
        {
            // The out value keeps "Unknown" on every false return.
            sTLType = "Unknown";

            if (img == null)
            {
                return false;
            }
            // A node map handle is needed, because the TLType feature is read through the remote
            // device node map.
            if (!Driver.INodeMapHandle.CanNodeMapHandle(img))
            {
                return false;
            }

            if (Driver.IDeviceControl.CanDeviceControl(img))
            {
                ulong hRemoteDevNodeMap = 0;
                IntPtr szHRemoteDevNodeMap = new IntPtr(sizeof(UInt64));

                // The command fills hRemoteDevNodeMap with 8 bytes, the size passed in
                // szHRemoteDevNodeMap; the result code is not checked, so a failed call leaves it
                // at 0.
                Driver.IDeviceControl.DCBinaryCommand(img, Driver.IDeviceControl.DeviceCtrlCmd(512, Driver.IDeviceControl.DC_OPERATION.GET), IntPtr.Zero, 0, new IntPtr(&hRemoteDevNodeMap), ref szHRemoteDevNodeMap);

                using (SharedNodeMap map = new SharedNodeMap(new IntPtr((long)hRemoteDevNodeMap)))
                {
                    // A zero handle, left when the command above gives nothing back, is turned
                    // into a false result here.
                    if (map == null || map.Handle == System.IntPtr.Zero)
                    {
                        return false;
                    }
                    else
                    {
                        // TLType
                        using (SharedNode node = GetNode(map, "TLType"))
                        {
                            if (node == null || node.Handle == System.IntPtr.Zero)
                            {
                                return false;
                            }
                            else
                            {
                                if (GenApi.NGetAsString(node, out sTLType) >= 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
