using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// This class wraps up all the error codes defined in CVTypes and make them available as constants for use from CVBDotNet client programs.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// No Error
        /// </summary>
        public const int Ok = 0x0;

        /// <summary>
        /// Generic Error.
        /// </summary>
        public const int Error = unchecked((int)0x80000001);

        /// <summary>
        /// A wrong Parameter was passed to a function.
        /// </summary>
        public const int Parameter = unchecked((int)0x80000002);

        /// <summary>
        /// File IO was tried but failed.
        /// </summary>
        public const int FileIO = unchecked((int)0x80000003);

        /// <summary>
        /// A Timeout occured.
        /// </summary>
        public const int Timeout = unchecked((int)0x80000004);

        /// <summary>
        /// A Memory Exception occured. There is probably insufficient memory for the requested operation.
        /// </summary>
        public const int Memory = unchecked((int)0x80000005);

        /// <summary>
        /// This color plane is not available within the Image.
        /// </summary>
        public const int InvalidPlane = unchecked((int)0x80000006);

        /// <summary>
        /// This datatype is not supported by this function.
        /// </summary>
        public const int UnsupportedDatatype = unchecked((int)0x80000007);

        /// <summary>
        /// There was an invalid port number issued for board control.
        /// </summary>
        public const int InvalidCameraPort = unchecked((int)0x80000008);

        /// <summary>
        /// There was a general board selection error.
        /// </summary>
        public const int BoardSelect = unchecked((int)0x80000009);

        /// <summary>
        /// An illegal trigger mode was requested.
        /// </summary>
        public const int InvalidTriggerMode = unchecked((int)0x8000000A);

        /// <summary>
        /// There was a board error while reading a property.
        /// </summary>
        public const int PropertyRead = unchecked((int)0x8000000B);

        /// <summary>
        /// There was a board error while writing a property.
        /// </summary>
        public const int PropertyWrite = unchecked((int)0x8000000C);

        /// <summary>
        /// The Port was not valid. The port ist readonly or does not exist.
        /// </summary>
        public const int InvalidPort = unchecked((int)0x8000000D);

        /// <summary>
        /// A port could not be read.
        /// </summary>
        public const int PortRead = unchecked((int)0x8000000E);

        /// <summary>
        /// A port could not be written.
        /// </summary>
        public const int PortWrite = unchecked((int)0x8000000F);

        /// <summary>
        /// No Image was available.
        /// </summary>
        public const int NoImage = unchecked((int)0x80000010);

        /// <summary>
        /// The CoaXPress interface was not found.
        /// </summary>
        public const int NoInterface = unchecked((int)0x80000011);

        /// <summary>
        /// The device or interface was busy.
        /// </summary>
        public const int Busy = unchecked((int)0x80000012);

        /// <summary>
        /// This feature is not supported.
        /// </summary>
        public const int NotSupported = unchecked((int)0x80000013);

        /// <summary>
        /// The grabbing or wait operation was aborted for an unspecified reason.
        /// </summary>
        public const int GrabAborted = unchecked((int)0x80000014);

        /// <summary>
        /// The operation failed because there was no PixelList.
        /// </summary>
        public const int NoPixelList = unchecked((int)0x80000015);

        /// <summary>
        /// The operation failed because there was not enough data provided.
        /// </summary>
        public const int NotEnoughData = unchecked((int)0x80000016);

        /// <summary>
        /// There was no active transformation where one was expected.
        /// </summary>
        public const int NoTransformation = unchecked((int)0x80000017);

        /// <summary>
        /// The operation can only be applied to a transformation with active linear mapping (e.g. 'Rigid', ..).
        /// </summary>
        public const int LinearOnly = unchecked((int)0x80000018);

        /// <summary>
        /// Division by zero.
        /// </summary>
        public const int DivisionByZero = unchecked((int)0x80000019);

        /// <summary>
        /// The image lines did not have the same length.
        /// </summary>
        public const int InvalidDimension = unchecked((int)0x8000001A);

        /// <summary>
        /// This ColorModel is not supported for this operation.
        /// </summary>
        public const int InvalidColorModel = unchecked((int)0x8000001B);

        /// <summary>
        /// This datatype is not supported for this operation, or datatypes did not match between multiple inputs.
        /// </summary>
        public const int InvalidDatatype = unchecked((int)0x8000001C);

        /// <summary>
        /// A wrong object was encountered. Objects with the same name did not have identical types (e.g. rectangle versus rectangle).
        /// </summary>
        public const int WrongObject = unchecked((int)0x8000001D);

        /// <summary>
        /// An operation could not be executed since the device was not in the correct state.
        /// </summary>
        public const int NotReady = unchecked((int)0x8000001E);

        /// <summary>
        /// An angle was expected (i.e. angle is UndefinedAngle).
        /// </summary>
        public const int NoAngle = unchecked((int)0x8000001F);

        /// <summary>
        /// A Vector2D was expected (i.e. angle is UninitializedObject or or nul vector).
        /// </summary>
        public const int NoVector2D = unchecked((int)0x80000020);

        /// <summary>
        /// A Line2D was expected (i.e. uninitialized, line, ray or segment).
        /// </summary>
        public const int NoLine2D = unchecked((int)0x80000021);

        /// <summary>
        /// A Vector2D had length zero.
        /// </summary>
        public const int Vector2DZeroLength = unchecked((int)0x80000022);

        /// <summary>
        /// Two vectors were unexpectedly identical.
        /// </summary>
        public const int VectorsIdentical = unchecked((int)0x80000023);

        /// <summary>
        /// Vertical Line  2D  (not applicable)
        /// </summary>
        public const int Line2DVertical = unchecked((int)0x80000024);

        /// <summary>
        /// Horizontal Line  2D  (not valid)
        /// </summary>
        public const int Line2DHorizontal = unchecked((int)0x80000025);

        /// <summary>
        /// An expected argument was missing.
        /// </summary>
        public const int NoArgument = unchecked((int)0x80000026);

        /// <summary>
        /// Line 2D undefined
        /// </summary>
        public const int Line2DUndefined = unchecked((int)0x80000027);

        /// <summary>
        /// No Intersection.
        /// </summary>
        public const int NoIntersection = unchecked((int)0x80000028);

        /// <summary>
        /// No Clipping.
        /// </summary>
        public const int NoClipping = unchecked((int)0x80000029);

        /// <summary>
        /// Not enough lines.
        /// </summary>
        public const int NotEnoughLines = unchecked((int)0x8000002A);

        /// <summary>
        /// There was a overflow error.
        /// </summary>
        public const int Overflow = unchecked((int)0x8000002B);

        /// <summary>
        /// No circle
        /// </summary>
        public const int NoCircle = unchecked((int)0x8000002C);

        /// <summary>
        /// Access Error. There was no permission to open the file or the object was locked already.
        /// </summary>
        public const int Access = unchecked((int)0x8000002D);

        /// <summary>
        /// Something is not present.
        /// </summary>
        public const int NotPresent = unchecked((int)0x8000002E);

        /// <summary>
        /// Something is  not present or not supported.
        /// </summary>
        public const int UnsupportedFeature = unchecked((int)0x8000002F);

        /// <summary>
        /// An index was to high or low
        /// </summary>
        public const int InvalidIndex = unchecked((int)0x80000030);

        /// <summary>
        /// No overlay
        /// </summary>
        public const int NoOverlay = unchecked((int)0x80000031);

        /// <summary>
        /// Error in state machine
        /// </summary>
        public const int InvalidState = unchecked((int)0x80000032);

        /// <summary>
        /// No point in result type
        /// </summary>
        public const int EmptyResult = unchecked((int)0x80000033);

        /// <summary>
        /// Required license serial number not found.
        /// </summary>
        public const int NoLicenseSerialNumber = unchecked((int)0x80010004);

        /// <summary>
        /// The provided license serial number was recognized to be invalid.
        /// </summary>
        public const int InvalidLicenseSerialNumber = unchecked((int)0x80010005);

        /// <summary>
        /// The provided license serial number cannot unlock an entity because it was generated for another entity.
        /// </summary>
        public const int WrongLicenseSerialNumber = unchecked((int)0x80010006);

        /// <summary>
        /// There is a mismatch between the internal data structures.
        /// </summary>
        public const int FormatError = unchecked((int)0x8001000B);

        /// <summary>
        /// No valid Area of interest
        /// </summary>
        public const int InvalidAoi = unchecked((int)0x80010068);

    }
}
