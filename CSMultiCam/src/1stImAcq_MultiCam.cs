using static Cvb.GenApi;

namespace CSMultiCam
{
    public enum AcquisitionState
    {
        /// <summary>
        /// Idle is listed first and is therefore 0, the default of a new AcquisitionState.
        /// </summary>
        Idle,
        Running
    }

    // enum of storage node value
    enum DC_PARAM_GENICAM
    {
        /// <summary>
        /// Each code is (index+1)*0x100, so the low byte is always zero. For example, index 0 gives
        /// 0x100 and index 28 gives 0x1D00. Because of the +1, no member equals 0, so a
        /// default-initialised value is not a valid code.
        /// </summary>
        DC_FACTORY_NODEMAP					= (0+1)*0x100,// IFactoryHandle
        DC_TL_NODEMAP						= (1+1)*0x100,// ISystemHandle
        DC_INTERFACE_NODEMAP				= (2+1)*0x100,// IInterfaceHandle
        DC_DEVICE_NODEMAP					= (3+1)*0x100,// IDeviceHandle
        DC_DEVICE_PORT_NODEMAP				= (4+1)*0x100,// IDevicePortHandle
        DC_DATASTREAM_NODEMAP				= (5+1)*0x100,// IDataStreamHandle

        DC_BUFFER_NODEMAP					= (6+1)*0x100,// IBufferNodeMap

        DC_BUFFER_INFO_TIMESTAMP			= (7+1)*0x100,// uint64_t
        DC_BUFFER_INFO_IMAGEID				= (8+1)*0x100,// uint64_t

        DC_DEVICE_IP						= (9+1)*0x100,// string
        DC_DEVICE_MAC						= (10+1)*0x100,// string
        DC_DEVICE_ID						= (11+1)*0x100,// string
        DC_INTERFACE_IP						= (12+1)*0x100,// string
        DC_INTERFACE_MAC					= (13+1)*0x100,// string

        DC_DATASTREAM_DST_PORT				= (14+1)*0x100,// int64_t // datastream port for native event or bsp event

        DC_DATASTREAM_DST_APPLY				= (15+1)*0x100,// void // RUN datastream
        /// <summary>
        /// This shares the value 0x1000 with DC_DATASTREAM_DST_APPLY, so the two cannot be told
        /// apart at runtime: a switch cannot list both, and ToString returns only one name.
        /// </summary>
        DC_BUFFER_INFO_DELIVERED_PAYLOADTYPE= (15+1)*0x100,// uint64_t

        DC_BUFFER_INFO_DELIVERED_PIXELTYPE	= (16+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_WIDTH		= (17+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_HEIGHT		= (18+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_XOFFSET	= (19+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_YOFFSET	= (20+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_XPADDING	= (21+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_YPADDING	= (22+1)*0x100,// uint64_t
        DC_BUFFER_INFO_NUM_PACKETS_MISSING	= (23+1)*0x100,// int64_t
        DC_BUFFER_INFO_PAYLOAD_SIZE			= (24+1)*0x100,// uint64_t

        DC_BUFFER_INFO_DELIVERED_TRAILER_HEIGHT	= (25+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_TRAILER_PAYLOAD_SIZE	= (26+1)*0x100,// uint64_t
        DC_BUFFER_INFO_DELIVERED_IMAGE_CHUNK_PRESENT	= (27+1)*0x100,// bool8_t
        DC_BUFFER_INFO_DELIVERED_TRAILER_CHUNK_LAYOUT_ID= (28+1)*0x100,// uint64_t
    };

    /// <summary>
    /// These values are plain ints, not DC_PARAM_GENICAM members.
    /// </summary>
    internal static class TGrabInfoCMD2 {
        public const int G2INFO_NUM_BUFFERS_CORRUPT				= 12;
        public const int G2INFO_NUM_BUFFERS_CORRUPT_ON_DELIVERY	= 13;
    }
}
