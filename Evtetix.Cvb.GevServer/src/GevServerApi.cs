namespace Evtetix.Cvb.GevServer
{
    public enum DriverType
    {
        /// <summary>
        /// Negative values mean automatic choice; the other values name explicit drivers.
        /// </summary>
        Auto = -1,
        Socket = 0,
        Filter = 1,
    }

    /// <remarks>Generated wrapper for GevServerLib enumeration GEVAPI_STATUS</remarks>
    /// <summary>
    /// Represents the reply status when polling data from GenApi nodes.
    /// </summary>
    public enum ReplyStatus
    {
        /// <summary>
        /// Command or register was successful
        /// </summary>
        Success = 0,
        
        /// <summary>
        /// Write access to register was denied
        /// </summary>
        AccessDenied = 1,
        
        /// <summary>
        /// Device or GEV server signaled 'busy'
        /// </summary>
        Busy = 2,
        
        /// <summary>
        /// Command reception was acknowledged but it can't be executed
        /// </summary>
        NotImplemented = 3,
        
        /// <summary>
        /// No memory available
        /// </summary>
        DataOverrun = 4,
        
        /// <summary>
        /// Invalid parameter
        /// </summary>
        InvalidParameter = 5,
        
        /// <summary>
        /// Wrong device configuration
        /// </summary>
        WrongConfig = 6,
        
        /// <summary>
        /// local problem (e.g. network failure, client needs to disconnect)
        /// </summary>
        LocalProblem = 7,
    }

    /// <summary>
    /// Represents the state of the GEV server.
    /// </summary>
    public enum GevServerState
    {
        /// <summary>
        /// No configuration upload or download from/to client possible.
        /// </summary>
        Configuration,
        
        /// <summary>
        /// No data from client to server.
        /// </summary>
        Disconnected,
        
        /// <summary>
        /// Data are passed from client to server.
        /// </summary>
        Connected,
        
        /// <summary>
        /// <code>FrameXBuilder</code> are used to receive and transmit normal data.
        /// </summary>
        AcquisitionEnabled,
    }

    /// <summary>
    /// Represents the namespace a node is created in.
    /// </summary>
    public enum Namespace
    {
        /// <summary>
        /// Standard namespace.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Custom namespace.
        /// </summary>
        Custom = 1,

        /// <summary>
        /// Private namespace.
        /// </summary>
        Private = 2,
    }
}
