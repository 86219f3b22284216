using System;

namespace Cvb
{
    /// <summary>
    /// Helpers for moving between plain error numbers and flagged codes.
    /// </summary>
    public static class Error
    {
        public static int CVC_ERROR(int a) {
            // Zero stays zero so success is never flagged; any other value gets the top bit set,
            // making it negative as an int. For example, 4 becomes 0x80000004. The uint cast lets
            // the OR work without a signed overflow.
            return ((a == 0) ? 0 : ((int)(0x80000000 | (uint)a)));
        }

        /// <summary>
        /// Keeps only the low 16 bits of an HRESULT, dropping severity and facility, so 0x80070005
        /// yields 5. The result is never negative.
        /// </summary>
        public static int CVC_ERROR_FROM_HRES(int hr) {
            return (hr & 0xffff);
        }

        /// <summary>
        /// Values are implicit and sequential from CVC_E_OK = 0, so inserting or reordering members
        /// shifts every later number; add new codes only at the end.
        /// </summary>
        public enum CVC_ERROR_CODES{
            CVC_E_OK = 0,
		    CVC_E_ERROR,							/* Undefined error */
		    CVC_E_PARAMETER,	                    /* Invalid parameter */
		    CVC_E_FILEIO,		                    /* Error on file I/O */
		    CVC_E_TIMEOUT,			                /* Timeout occured */
		    CVC_E_MEMORY,			                /* Memory allocation failed */
		    CVC_E_INVALIDPLANE,	                    /* Invalid plane for acquisition */
		    CVC_E_UNSUPPORTEDDATATYPE,			    /* Data type not supported on this device */
		    CVC_E_INVALIDCAMERAPORT,		        /* No camera connected to the port */
		    CVC_E_BOARDSELECT,	                    /* Board select failed */
		    CVC_E_INVALIDTRIGGERMODE,		        /* Unsupported trigger mode */
		    CVC_E_PROPERTYREAD,	                    /* Reading of a camera property failed */
		    CVC_E_PROPERTYWRITE,	                /* Writing to a camera property failed */
		    CVC_E_INVALIDPORT,	                    /* Invalid port */	
		    CVC_E_PORTREAD,		                    /* Reading of a port's value failed */
		    CVC_E_PORTWRITE,		                /* Writing tio a port's value failed */
		    CVC_E_NOIMAGE,
		    CVC_E_NOINTERFACE,
		    CVC_E_BUSY,
		    CVC_E_NOTSUPPORTED,
		    CVC_E_GRABABORTED,
		    CVC_E_NOPIXELLIST,
		    CVC_E_NOTENOUGHDATA,
		    CVC_E_NOTRANSFORMATION,
		    CVC_E_LINEAR_ONLY,
		    CVC_E_DIVISIONBYZERO,
		    CVC_E_INVALIDDIMENSION,
		    CVC_E_INVALIDCOLORMODEL,
		    CVC_E_INVALIDDATATYPE,
		    CVC_E_WRONGOBJECT,
		    CVC_E_NOTREADY,
		    CVC_E_NOANGLE,
		    CVC_E_NOVECTOR2D,
		    CVC_E_NOLINE2D,
		    CVC_E_VECTOR2D_ZERO_LENGTH,
		    CVC_E_VECTORS_IDENTICAL,
		    CVC_E_LINE2D_VERTICAL,
		    CVC_E_LINE2D_HORIZONTAL,
		    CVC_E_NOARGUMENT,
		    CVC_E_LINE2D_UNDEFINED,
		    CVC_E_NOINTERSECTION,
		    CVC_E_NOCLIPPING,
		    CVC_E_NOTENOUGHLINES,
		    CVC_E_OVERFLOW,			                /* Data type overflow */
		    CVC_E_NOCIRCLE,		                    /* Cannot fit cirlce to points */
		    CVC_E_ACCESS,		                    /* Access to value is not possible  */
		    CVC_E_NOTPRESENT,	                    /* Value is not present in this device */
		    CVC_E_UNSUPPORTEDFEATURE,			    /* Feature is not supported by installed firmware or FPGA */
		    CVC_E_INVALIDINDEX,	                    /* Accessing element with invalid index */
		    CVC_E_NOOVERLAY		                    /* No overlay plane available */
        }
    }
}
