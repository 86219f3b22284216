/*
 * Error codes, numbered without gaps from 0 to 47, that the image control reports. The sink helper
 * receives one as the first argument of its CVCError event and hands it to the handler unchanged.
 */
namespace CVIMAGELib
{
    /// <summary>
    /// Declared without a base type, so its underlying type is int and a code crosses the COM
    /// boundary as a 32-bit integer.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// CVC_E_OK is the only zero member and every other member is nonzero, so a single
        /// comparison with CVC_E_OK separates it from all the rest.
        /// </summary>
        CVC_E_OK = 0,
        CVC_E_ERROR = 1,
        CVC_E_PARAMETER = 2,
        CVC_E_FILEIO = 3,
        CVC_E_TIMEOUT = 4,
        CVC_E_MEMORY = 5,
        CVC_E_INVALIDPLANE = 6,
        CVC_E_UNSUPPORTEDDATATYPE = 7,
        CVC_E_INVALIDCAMERAPORT = 8,
        CVC_E_BOARDSELECT = 9,
        CVC_E_INVALIDTRIGGERMODE = 10,
        CVC_E_PROPERTYREAD = 11,
        CVC_E_PROPERTYWRITE = 12,
        CVC_E_INVALIDPORT = 13,
        CVC_E_PORTREAD = 14,
        CVC_E_PORTWRITE = 15,
        CVC_E_NOIMAGE = 16,
        CVC_E_NOINTERFACE = 17,
        CVC_E_BUSY = 18,
        CVC_E_NOTSUPPORTED = 19,
        CVC_E_GRABABORTED = 20,
        CVC_E_NOPIXELLIST = 21,
        CVC_E_NOTENOUGHDATA = 22,
        CVC_E_NOTRANSFORMATION = 23,
        CVC_E_LINEAR_ONLY = 24,
        CVC_E_DIVISIONBYZERO = 25,
        CVC_E_INVALIDDIMENSION = 26,
        CVC_E_INVALIDCOLORMODEL = 27,
        CVC_E_INVALIDDATATYPE = 28,
        CVC_E_WRONGOBJECT = 29,
        CVC_E_NOTREADY = 30,
        CVC_E_NOANGLE = 31,
        CVC_E_NOVECTOR2D = 32,
        CVC_E_NOLINE2D = 33,
        CVC_E_VECTOR2D_ZERO_LENGTH = 34,
        CVC_E_VECTORS_IDENTICAL = 35,
        CVC_E_LINE2D_VERTICAL = 36,
        CVC_E_LINE2D_HORIZONTAL = 37,
        CVC_E_NOARGUMENT = 38,
        CVC_E_LINE2D_UNDEFINED = 39,
        CVC_E_NOINTERSECTION = 40,
        CVC_E_NOCLIPPING = 41,
        CVC_E_NOTENOUGHLINES = 42,
        CVC_E_OVERFLOW = 43,
        CVC_E_NOCIRCLE = 44,
        CVC_E_ACCESS = 45,
        CVC_E_NOTPRESENT = 46,
        CVC_E_UNSUPPORTEDFEATURE = 47
    }
}
