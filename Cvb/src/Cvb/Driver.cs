/*
 * Exposes a native frame-grabber driver library to .NET as static wrappers, grouped into nested
 * classes by capability. Each wrapper casts its Image.IMG or Image.OBJ handle to IntPtr and
 * forwards it to DriverLib. Status-returning methods hand back the native status integer, while
 * results leave through out or ref parameters, converted on the way between enums, int, uint and
 * IntPtr. Every capability class has a Can... method that asks DriverLib whether a handle supports
 * that group. String results use two calls: the first, with no buffer, returns a size; a
 * StringBuilder of that size is allocated; the second call fills it. Calls that produce a new
 * image, node map, device object or discovery list come in pairs: one overload wraps the raw
 * pointer in a plain handle type, the other in a Shared... type.
 */
using System;
using System.Text;
using Evtetix.Cvb;

namespace Cvb
{
    /// <summary>
    /// Driver declares no fields of its own, so calls through its nested classes are independent of
    /// each other. All context travels in the handles the caller passes in.
    /// </summary>
    public static class Driver
    {
        /// <summary>
        /// Typed handle for a device object. It adds only constructors and implicit conversions to
        /// Image.OBJ, so a DEVOBJ holds exactly the raw value it was built from. Because it derives
        /// from Image.OBJ, it can also be passed to INodeMapHandle2, whose methods take Image.OBJ.
        /// </summary>
        public class DEVOBJ
            : Image.OBJ
        {
            /// <summary>
            /// Each numeric constructor passes its argument straight to the matching base
            /// constructor. No value is checked in this class, so a handle of 0 is accepted here
            /// like any other.
            /// </summary>
            public DEVOBJ(int handle) : base(handle) { }

            public DEVOBJ(long handle) : base(handle) { }

            public DEVOBJ(IntPtr handle) : base(handle) { }

            /// <summary>
            /// Builds a second wrapper around the same raw handle by reading the other instance
            /// through ToIntPtr and passing that to the IntPtr base constructor. Nothing beyond the
            /// handle value is copied by this class.
            /// </summary>
            public DEVOBJ(DEVOBJ handle) : base(handle.ToIntPtr())
            {
            }

            /// <summary>
            /// Together with the two conversions below, this lets an int, long or IntPtr be used
            /// wherever a DEVOBJ is expected. Each conversion runs the matching constructor.
            /// Because the conversions are implicit, any integer becomes a device handle without a
            /// cast at the call site.
            /// </summary>
            public static implicit operator Driver.DEVOBJ(int handle) => new Driver.DEVOBJ(handle);

            public static implicit operator Driver.DEVOBJ(long handle) => new Driver.DEVOBJ(handle);

            public static implicit operator Driver.DEVOBJ(IntPtr handle) => new Driver.DEVOBJ(handle);
        }

        /// <summary>
        /// The native call resolves the access token into a raw pointer in pObj. The wrapper is
        /// then built from that pointer whatever the status was, so deviceObject is assigned even
        /// on failure. Check the returned status before using it.
        /// </summary>
        public static int LoadDeviceObject(string accessToken, out Driver.DEVOBJ deviceObject)
        {
            IntPtr pObj;
            // The native status is kept and returned unchanged after the out parameter has been
            // set.
            int status = DriverLib.LoadDeviceObject(accessToken, out pObj);
            deviceObject = new Driver.DEVOBJ(pObj);
            return status;
        }

        /// <summary>
        /// Makes the same native call as the DEVOBJ overload; only the wrapping differs. The
        /// pointer goes into a SharedDeviceObject constructed with a second argument of false. This
        /// one is also assigned before the status is returned, so test the status first.
        /// </summary>
        public static int LoadDeviceObject(string accessToken, out Cvb.SharedDeviceObject deviceObject)
        {
            IntPtr pObj;
            int status = DriverLib.LoadDeviceObject(accessToken, out pObj);
            deviceObject = new Cvb.SharedDeviceObject(pObj, false);
            return status;
        }

        /// <summary>
        /// Typed handle for the list built by DeviceDiscovery.Discover and read or changed by
        /// GetNumATEntries, GetATEntryInfo, SetATParameter and SetATFeature. Like DEVOBJ, it is
        /// only Image.OBJ plus constructors and implicit conversions.
        /// </summary>
        public class ATLIST
            : Image.OBJ
        {
            public ATLIST(int handle) : base(handle) { }

            public ATLIST(long handle) : base(handle) { }

            public ATLIST(IntPtr handle) : base(handle) { }

            /// <summary>
            /// Wraps the other list's raw handle, taken through ToIntPtr, so both ATLIST instances
            /// refer to the same handle value.
            /// </summary>
            public ATLIST(ATLIST handle) : base(handle.ToIntPtr())
            {
            }

            /// <summary>
            /// Implicit conversions from int, long and IntPtr, each going through the matching
            /// constructor, so raw numbers can be passed where an ATLIST parameter is declared.
            /// </summary>
            public static implicit operator Driver.ATLIST(int handle) => new Driver.ATLIST(handle);

            public static implicit operator Driver.ATLIST(long handle) => new Driver.ATLIST(handle);

            public static implicit operator Driver.ATLIST(IntPtr handle) => new Driver.ATLIST(handle);
        }

        /// <summary>
        /// Basic acquisition group: capability test, snap, timeout, configuration dialog and driver
        /// identification. Each method is a single forwarding call on the image handle, and no
        /// state is kept between calls. Grab carries an Obsolete attribute pointing to IGrab2.
        /// </summary>
        public class IGrabber
        {
            /// <summary>
            /// The three pointers come back exactly as the native call wrote them. This wrapper
            /// neither wraps nor interprets them, so their meaning and lifetime are set by the
            /// native library alone.
            /// </summary>
            public static int GetModule(
                Cvb.Image.IMG img,
                out IntPtr ppA,
                out IntPtr ppB,
                out IntPtr ppC)
            {
                return DriverLib.GetModule((IntPtr)img, out ppA, out ppB, out ppC);
            }

            /// <summary>
            /// Identifies an image as a grabber image.
            /// </summary>
            /// <param name="img">Handle to the image to test.</param>
            /// <returns>TRUE - The handle represents a grabber image FALSE - The handle is not a grabber
            /// image.</returns>
            public static bool CanGrabber(Image.IMG img)
            {
                return DriverLib.CanGrabber((IntPtr)img);
            }

            /// <summary>
            /// Grabs images.
            /// </summary>
            /// <param name="img">Handle to an image object as obtained by IDevice().</param>
            /// <returns>The function returns a status indicating the function result C_OK or a negative error
            /// code.</returns>
            [Obsolete("Use IGrab2 functionality instead")]
            public static int Grab(Cvb.Image.IMG img)
            {
                return DriverLib.Grab((IntPtr)img);
            }

            /// <summary>
            /// Snaps an image.
            /// </summary>
            /// <param name="img">Handle to an image object as obtained by IDevice().</param>
            /// <returns>The function returns a status indicating the function result C_OK or a negative error
            /// code.</returns>
            public static int Snap(Cvb.Image.IMG img)
            {
                return DriverLib.Snap((IntPtr)img);
            }

            /// <summary>
            /// Sets the timeout value to a given value.
            /// </summary>
            /// <param name="img">Handle to an image object as obtained by IDevice().</param>
            /// <param name="timeOut">New timeout value, in milliseconds.</param>
            public static int SetTimeout(Cvb.Image.IMG img, int timeOut)
            {
                // timeOut goes through an int-to-uint cast, which in the default unchecked context
                // reinterprets negative values. For example, -1, the value of
                // TTimeoutStatus.CVC_TIMEOUT_INFINITE, reaches the native call as 4294967295, and
                // -2 as 4294967294.
                return DriverLib.SetTimeout((IntPtr)img, (uint)timeOut);
            }

            /// <summary>
            /// Shows a device's Configuration Dialog.
            /// </summary>
            /// <param name="img">Handle to an image object as obtained by IDevice().</param>
            /// <returns>The function returns a status indicating the function result C_OK or a negative error
            /// code.</returns>
            public static int ShowDialog(Cvb.Image.IMG img)
            {
                // A single forwarding call. The returned status is the only result; nothing is
                // read back into managed code.
                return DriverLib.ShowDialog((IntPtr)img);
            }

            /// <summary>
            /// Finds the driver name for a given driver ID.
            /// </summary>
            /// <param name="guid">Drivers ID, usually a C_DEVICEID_GUID.</param>
            /// <param name="name">Out parameter that returns the driver name.</param>
            /// <returns>The function returns a status indicating the function result C_OK or a negative error
            /// code.</returns>
            public static int FindDriverName(Guid guid, out string name)
            {
                // The builder starts empty with room for 255 characters. The name is whatever the
                // native call put in it.
                StringBuilder sbName = new StringBuilder(255);
                int status = DriverLib.FindDriverName(guid, sbName);
                // name is set even when status reports an error. In that case it holds whatever
                // the builder contains, which is an empty string if nothing was written.
                name = sbName.ToString();
                return status;
            }

            /// <summary>
            /// Gets the driver ID.
            /// </summary>
            /// <param name="img">Handle to an image object as obtained by IDevice().</param>
            /// <param name="guid">The GUID of the device.</param>
            /// <returns>The function returns a status indicating the function result C_OK or a negative error
            /// code.</returns>
            public static int GetDriverID(Image.IMG img, out Guid guid)
            {
                // The returned guid can be compared with the DriverIDs constants below, or passed
                // to FindDriverName to get a readable name.
                return DriverLib.GetDriverID((IntPtr)img, out guid);
            }

            /// <summary>
            /// Static readonly GUID fields, each built from the same numbers as the braced form in
            /// its doc comment, for comparison with the guid returned by GetDriverID. Being
            /// readonly static fields rather than constants, they are created once when the class
            /// is first used.
            /// </summary>
            public class DriverIDs
            {
                /// <summary>
                ///GUID for ICP grabber drivers    
                /// </summary>
                /// {E467CBED-DCE4-11D0-AE5F-000024904C20}    
                public static readonly Guid ICP_ID = new Guid(0xE467CBED, 0xDCE4, 0x11D0, 0xAE, 0x5F, 0x00, 0x00, 0x24, 0x90, 0x4C, 0x20);

                /// <summary>
                ///GUID for IMP grabber drivers    
                /// </summary>
                /// {847406AB-4A34-11D1-AC6A-0060082C35EC}    
                public static readonly Guid IMP_ID = new Guid(0x847406AB, 0x4A34, 0x11D1, 0xAC, 0x6A, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xEC);

                /// <summary>
                ///GUID for ICASYNC grabber drivers    
                /// </summary>
                /// {F4C2EB26-262A-11D2-BF33-006008298923}    
                public static readonly Guid ICASYNC_ID = new Guid(0xF4C2EB26, 0x262A, 0x11D2, 0xBF, 0x33, 0x00, 0x60, 0x08, 0x29, 0x89, 0x23);

                /// <summary>
                ///GUID for PCVISION grabber drivers
                /// </summary>
                /// {3E74BCAB-AC39-11D1-BCDD-006008298923}
                public static readonly Guid PCVISION_ID = new Guid(0x3E74BCAB, 0xAC39, 0x11D1, 0xBC, 0xDD, 0x00, 0x60, 0x08, 0x29, 0x89, 0x23);

                /// <summary>
                ///GUID for PCCOMP grabber drivers    
                /// </summary>
                /// {18D73BC6-8ABE-11D2-988F-0060082C35E6}
                public static readonly Guid PCCOMP_ID = new Guid(0x18D73BC6, 0x8ABE, 0x11D2, 0x98, 0x8F, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xE6);

                /// <summary>
                ///GUID for PCDIG grabber drivers    
                /// </summary>
                /// {4FA2AE6A-34FA-11D3-B1D2-0060082C35EC}    
                public static readonly Guid PCDIG_ID = new Guid(0x4FA2AE6A, 0x34FA, 0x11D3, 0xB1, 0xD2, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xEC);

                /// <summary>
                ///GUID for PCRGB grabber drivers    
                /// </summary>
                /// {35B00123-DA24-11D3-B331-006008298923}    
                public static readonly Guid PCRGB_ID = new Guid(0x35B00123, 0xDA24, 0x11D3, 0xB3, 0x31, 0x00, 0x60, 0x08, 0x29, 0x89, 0x23);

                /// <summary>
                ///GUID for PCVISIONIFC grabber drivers    
                /// </summary>
                /// {8BF8F938-ADEE-453E-B860-6364FA570D20}
                public static readonly Guid PCVISIONIFC_ID = new Guid(0x8BF8F938, 0xADEE, 0x453E, 0xB8, 0x60, 0x63, 0x64, 0xFA, 0x57, 0x0D, 0x20);

                /// <summary>
                ///GUID for PCVISIONPLUS grabber drivers
                /// </summary>
                /// {83E87AB7-58B1-11D4-B321-006008298923}    
                public static readonly Guid PCVISIONPLUS_ID = new Guid(0x83E87AB7, 0x58B1, 0x11D4, 0xB3, 0x21, 0x00, 0x60, 0x08, 0x29, 0x89, 0x23);

                /// <summary>GUID for PC2VISION grabber drivers    
                /// </summary>
                /// {A907E11A-81E5-44FF-8F40-945E50E80AE4}    
                public static readonly Guid PC2VISION_ID = new Guid(0xA907E11A, 0x81E5, 0x44FF, 0x8F, 0x40, 0x94, 0x5E, 0x50, 0xE8, 0x0A, 0xE4);

                /// <summary>
                ///GUID for PCCAMLINK grabber drivers
                /// </summary>
                /// {13D92B62-3A0A-4B77-AA80-6FB8470A726B}    
                public static readonly Guid PCCAMLINK_ID = new Guid(0x13D92B62, 0x3A0A, 0x4B77, 0xAA, 0x80, 0x6F, 0xB8, 0x47, 0x0A, 0x72, 0x6B);

                /// <summary>
                ///GUID for PC2CAMLINK grabber drivers    
                /// </summary>
                /// {AFD2C158-E5F9-4789-AA73-239A8D11FAFB}    
                public static readonly Guid PC2CAMLINK_ID = new Guid(0xAFD2C158, 0xE5F9, 0x4789, 0xAA, 0x73, 0x23, 0x9A, 0x8D, 0x11, 0xFA, 0xFB);

                /// <summary>
                ///GUID for PCLINESCAN grabber drivers    
                /// </summary>
                /// {D9A589B1-99F2-4843-8656-DA711F2613ED}    
                public static readonly Guid PCLINESCAN_ID = new Guid(0xD9A589B1, 0x99F2, 0x4843, 0x86, 0x56, 0xDA, 0x71, 0x1F, 0x26, 0x13, 0xED);

                /// <summary>
                ///GUID for VIPERQUAD grabber drivers    
                /// </summary>
                /// {BD1FD3B6-EC29-44A1-9FA7-10CB207D8844}    
                public static readonly Guid VIPERQUAD_ID = new Guid(0xBD1FD3B6, 0xEC29, 0x44A1, 0x9F, 0xA7, 0x10, 0xCB, 0x20, 0x7D, 0x88, 0x44);

                /// <summary>
                ///GUID for VIPERDIGITAL grabber drivers    
                /// </summary>
                /// {FB046900-C4C9-43F9-9C51-C13B91F27E9F}    
                public static readonly Guid VIPERDIGITAL_ID = new Guid(0xFB046900, 0xC4C9, 0x43F9, 0x9C, 0x51, 0xC1, 0x3B, 0x91, 0xF2, 0x7E, 0x9F);

                /// <summary>
                ///GUID for VIPERRGB grabber drivers    
                /// </summary>
                /// {9374B031-9D7C-40E6-B7E6-78E307EE400F}    
                public static readonly Guid VIPERRGB_ID = new Guid(0x9374B031, 0x9D7C, 0x40E6, 0xB7, 0xE6, 0x78, 0xE3, 0x07, 0xEE, 0x40, 0x0F);

                /// <summary>
                ///GUID for VIPERCL grabber drivers    
                /// </summary>
                /// {E28565A8-0339-4FE8-96BB-2793A89319D1}    
                public static readonly Guid VIPERCL_ID = new Guid(0xE28565A8, 0x0339, 0x4FE8, 0x96, 0xBB, 0x27, 0x93, 0xA8, 0x93, 0x19, 0xD1);

                /// <summary>
                ///GUID for BANDIT2 grabber drivers    
                /// </summary>
                /// {E28565A8-0339-4FE8-96BB-2793A89319D2}    
                public static readonly Guid BANDIT2_ID = new Guid(0xE28565A8, 0x0339, 0x4FE8, 0x96, 0xBB, 0x27, 0x93, 0xA8, 0x93, 0x19, 0xD2);

                /// <summary>
                ///GUID for X64CL grabber drivers    
                /// </summary>
                /// {E6D9A5A3-78FB-46A8-8E6C-90991DC87EDE}    
                public static readonly Guid X64CL_ID = new Guid(0xE6D9A5A3, 0x78FB, 0x46A8, 0x8E, 0x6C, 0x90, 0x99, 0x1D, 0xC8, 0x7E, 0xDE);

                /// <summary>
                ///GUID for X64AN grabber drivers    
                /// </summary>
                /// {D431D894-1EC1-4F36-8E98-67C4772CF217}    
                public static readonly Guid X64AN_ID = new Guid(0xD431D894, 0x1EC1, 0x4F36, 0x8E, 0x98, 0x67, 0xC4, 0x77, 0x2C, 0xF2, 0x17);

                /// <summary>
                ///GUID for X64LVDS grabber drivers    
                /// </summary>
                /// {BB10443F-C7FD-4100-BAC1-720C779D4F25}    
                public static readonly Guid X64LVDS_ID = new Guid(0xBB10443F, 0xC7FD, 0x4100, 0xBA, 0xC1, 0x72, 0x0C, 0x77, 0x9D, 0x4F, 0x25);

                /// <summary>
                ///GUID for X64CLIPRO grabber drivers    
                /// </summary>
                /// {E8F26B37-AD41-4A55-858C-1C0C37573D51}    
                public static readonly Guid X64CLIPRO_ID = new Guid(0xE8F26B37, 0xAD41, 0x4A55, 0x85, 0x8C, 0x1C, 0x0C, 0x37, 0x57, 0x3D, 0x51);

                /// <summary>
                ///GUID for NETSIGHT2 grabber drivers    
                /// </summary>
                /// {5E0BBE2A-A07E-407C-A667-254D3114EA5C}    
                public static readonly Guid NETSIGHT2_ID = new Guid(0x5E0BBE2A, 0xA07E, 0x407C, 0xA6, 0x67, 0x25, 0x4D, 0x31, 0x14, 0xEA, 0x5C);

                /// <summary>
                ///GUID for NETSIGHTII grabber drivers    
                /// </summary>
                /// {B3749199-D6D9-48F6-AFC5-1B22E9B4AB3E}    
                public static readonly Guid NETSIGHTIICL_ID = new Guid(0xB3749199, 0xD6D9, 0x48F6, 0xAF, 0xC5, 0x1B, 0x22, 0xE9, 0xB4, 0xAB, 0x3E);

                /// <summary>
                ///GUID for GENIE grabber drivers    
                /// </summary>
                /// {BAAA8EDA-D012-47C3-803A-2E4D15C3619A}    
                public static readonly Guid GENIE_ID = new Guid(0xBAAA8EDA, 0xD012, 0x47C3, 0x80, 0x3A, 0x2E, 0x4D, 0x15, 0xC3, 0x61, 0x9A);

                /// <summary>
                ///GUID for XceleraCL+LX1 grabber drivers    
                /// </summary>
                /// {AB73B0A3-A966-4DEC-BA6D-BBA257C859CC}    
                public static readonly Guid XCELERACLLX1_ID = new Guid(0xAB73B0A3, 0xA966, 0x4DEC, 0xBA, 0x6D, 0xBB, 0xA2, 0x57, 0xC8, 0x59, 0xCC);

                /// <summary>
                ///GUID for XceleraAN+LX1 grabber drivers    
                /// </summary>
                /// {94FCAC0F-7B1E-48A8-9126-0D10CCB5637E}    
                public static readonly Guid XCELERAANLX1_ID = new Guid(0x94FCAC0F, 0x7B1E, 0x48A8, 0x91, 0x26, 0x0D, 0x10, 0xCC, 0xB5, 0x63, 0x7E);

                /// <summary>
                ///GUID for XceleraCL+PX8 grabber drivers    
                /// </summary>
                /// {1F68564C-5FA0-4EAE-848B-FC4A548790A5}    
                public static readonly Guid XCELERACLPX8_ID = new Guid(0x1F68564C, 0x5FA0, 0x4EAE, 0x84, 0x8B, 0xFC, 0x4A, 0x54, 0x87, 0x90, 0xA5);

                /// <summary>
                ///GUID for XceleraLVDS+PX4 grabber drivers    
                /// </summary>
                /// {2581EF57-7848-4519-9930-2C723F7BED07}    
                public static readonly Guid XCELERALVDSPX4_ID = new Guid(0x2581EF57, 0x7848, 0x4519, 0x99, 0x30, 0x2C, 0x72, 0x3F, 0x7B, 0xED, 0x07);

                /// <summary>
                ///GUID for XceleraCL+PX4 grabber drivers    
                /// </summary>
                /// {4A0AE967-5680-4F1D-ABC7-621F82E56F36}    
                public static readonly Guid XCELERACLPX4_ID = new Guid(0x4A0AE967, 0x5680, 0x4F1D, 0xAB, 0xC7, 0x62, 0x1F, 0x82, 0xE5, 0x6F, 0x36);

                /// <summary>
                /// GUID for XtiumCL+PX4 grabber drivers    
                /// </summary>
                /// {DB9C8550-BCD8-49B1-BD86-8818F62C929B}
                public static readonly Guid XTIUMCLPX4_ID = new Guid(0xDB9C8550, 0xBCD8, 0x49B1, 0xBD, 0x86, 0x88, 0x18, 0xF6, 0x2C, 0x92, 0x9B);

                /// <summary>
                /// GUID for XtiumCL+MX4 grabber drivers
                /// </summary>
                /// <remarks>{E8FCA67C-EE10-4B12-8FAE-1BE6DDE45DAA}</remarks>
                public static readonly Guid XTIUMCLMX4_ID = new Guid(0xE8FCA67C, 0xEE10, 0x4B12, 0x8F, 0xAE, 0x1B, 0xE6, 0xDD, 0xE4, 0x5D, 0xAA);

                /// <summary>
                ///GUID for XtiumCL+HSPX8 grabber drivers
                /// </summary>
                /// {80BF105C-20BD-4275-9661-8C89306392B4}
                public static readonly Guid XTIUMCLHSPX8_ID = new Guid(0x80BF105C, 0x20BD, 0x4275, 0x96, 0x61, 0x8C, 0x89, 0x30, 0x63, 0x92, 0xB4);

                /// <summary>
                ///GUID for XtiumCL+HSPX4 grabber drivers    
                /// </summary>
                /// {EAA79668-7B57-4DE4-B1B0-9E5D48B3FCAE}    
                public static readonly Guid XTIUMCLHSPX4_ID = new Guid(0xEAA79668, 0x7B57, 0x4DE4, 0xB1, 0xB0, 0x9E, 0x5D, 0x48, 0xB3, 0xFC, 0xAE);

                /// <summary>
                /// Guid for PC2VisionCxp and PC3VisionCxp (with Sapera installed)
                /// </summary>
                /// <remarks>{279ADFD8-91B1-4E13-96C3-1938B4D5A0C9}</remarks>
                public static readonly Guid PC2VISION_SAPERA_ID = new Guid(0x279ADFD8, 0x91B1, 0x4E13, 0x96, 0xC3, 0x19, 0x38, 0xB4, 0xD5, 0xA0, 0xC9);
                /// <summary>
                ///GUID for PXC grabber drivers    
                /// </summary>
                /// {CE8C1964-60F3-11D1-823B-0060082C35EC}    
                public static readonly Guid PXC_ID = new Guid(0xCE8C1964, 0x60F3, 0x11D1, 0x82, 0x3B, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xEC);

                /// <summary>
                ///GUID for PX grabber drivers    
                /// </summary>
                /// {D0160AE2-F10D-11D0-AE8D-00A024904C20}    
                public static readonly Guid PX_ID = new Guid(0xD0160AE2, 0xF10D, 0x11D0, 0xAE, 0x8D, 0x00, 0xA0, 0x24, 0x90, 0x4C, 0x20);

                /// <summary>
                ///GUID for PXD grabber drivers    
                /// </summary>
                /// {8E5AB585-98F6-11D3-94E0-0060082C35EC}    
                public static readonly Guid PXD_ID = new Guid(0x8E5AB585, 0x98F6, 0x11D3, 0x94, 0xE0, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xEC);

                /// <summary>
                ///GUID for PXR grabber drivers    
                /// </summary>
                /// {DE880937-120D-46E6-B666-878428AAFC7E}    
                public static readonly Guid PXR_ID = new Guid(0xDE880937, 0x120D, 0x46E6, 0xB6, 0x66, 0x87, 0x84, 0x28, 0xAA, 0xFC, 0x7E);

                /// <summary>
                ///GUID for RoadRunners grabber drivers    
                /// </summary>
                /// {2939BC17-FED5-11D1-83E3-0060082C35EC}    
                public static readonly Guid ROADRUNNER_ID = new Guid(0x2939BC17, 0xFED5, 0x11D1, 0x83, 0xE3, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xEC);

                /// <summary>
                ///GUID for ImaScangrabber drivers    
                ///  </summary>
                /// {ED09F4E1-2F6C-11D1-A016-000001020560}    
                public static readonly Guid IMASCAN_ID = new Guid(0xED09F4E1, 0x2F6C, 0x11D1, 0xA0, 0x16, 0x00, 0x00, 0x01, 0x02, 0x05, 0x60);

                /// <summary>
                ///GUID for Hi-DefAccura grabber drivers    
                /// </summary>
                /// {7CB2D28A-BA08-4FA1-BBAD-2911181EA52D}
                public static readonly Guid HIDEFACCURA_ID = new Guid(0x7CB2D28A, 0xBA08, 0x4FA1, 0xBB, 0xAD, 0x29, 0x11, 0x18, 0x1E, 0xA5, 0x2D);

                /// <summary>
                ///GUID for iSeriesDMono grabber drivers    
                ///  </summary>
                /// {0B8F71BC-8715-4281-BA7F-C13B636B6C13}    
                public static readonly Guid ISERIEDMONO_ID = new Guid(0x0B8F71BC, 0x8715, 0x4281, 0xBA, 0x7F, 0xC1, 0x3B, 0x63, 0x6B, 0x6C, 0x13);

                /// <summary>
                ///GUID for iSeriesRGB grabber drivers    
                /// </summary>
                /// {AF8A3014-05A6-444F-8B1C-E1A3E04993D3}    
                public static readonly Guid ISERIESRGB_ID = new Guid(0xAF8A3014, 0x05A6, 0x444F, 0x8B, 0x1C, 0xE1, 0xA3, 0xE0, 0x49, 0x93, 0xD3);

                /// <summary>
                ///GUID for Icolor grabber drivers    
                /// </summary>
                /// <remarks>{52004EF9-8DF1-48A0-BB89-BC1DB970443E}</remarks>    
                public static readonly Guid ICOLOR_ID = new Guid(0x52004EF9, 0x8DF1, 0x48A0, 0xBB, 0x89, 0xBC, 0x1D, 0xB9, 0x70, 0x44, 0x3E);

                /// <summary>
                ///GUID for AccuStream grabber drivers    
                /// </summary>
                /// {78A0ACA5-1A6D-45AB-AD17-962870222BFF}    
                public static readonly Guid ACCUSTREAM_ID = new Guid(0x78A0ACA5, 0x1A6D, 0x45AB, 0xAD, 0x17, 0x96, 0x28, 0x70, 0x22, 0x2B, 0xFF);

                /// <summary>
                ///GUID for Meteor II grabber drivers    
                /// </summary>
                /// {DE60CDDD-C488-11D1-A6AA-0060082C35E6}    
                public static readonly Guid METEORII_ID = new Guid(0xDE60CDDD, 0xC488, 0x11D1, 0xA6, 0xAA, 0x00, 0x60, 0x08, 0x2C, 0x35, 0xE6);

                /// <summary>
                ///GUID for AVT1394 grabber drivers    
                /// </summary>
                /// {58CF74A6-33B3-4D99-8152-39FECD5E2472}
                public static readonly Guid AVT1394_ID = new Guid(0x58CF74A6, 0x33B3, 0x4D99, 0x81, 0x52, 0x39, 0xFE, 0xCD, 0x5E, 0x24, 0x72);

                /// <summary>
                ///GUID for AVT1394_2 grabber drivers    
                /// </summary>
                /// {1A019269-6496-4287-9D6C-EFBA742DBEF7}    
                public static readonly Guid AVT1394_2_ID = new Guid(0x1A019269, 0x6496, 0x4287, 0x9D, 0x6C, 0xEF, 0xBA, 0x74, 0x2D, 0xBE, 0xF7);

                /// <summary>
                ///GUID for CMDR1394 grabber drivers    
                /// </summary>
                /// {DD17CEC6-D4D0-4ADE-B19B-BEEBE29FD32F}    
                public static readonly Guid CMDR1394_ID = new Guid(0xDD17CEC6, 0xD4D0, 0x4ADE, 0xB1, 0x9B, 0xBE, 0xEB, 0xE2, 0x9F, 0xD3, 0x2F);

                /// <summary>
                ///GUID for VRMagic grabber drivers    
                /// </summary>
                /// {7EFD6460-D5F3-4236-81BB-42103066DECD}    
                public static readonly Guid VRMAGIC_ID = new Guid(0x7EFD6460, 0xD5F3, 0x4236, 0x81, 0xBB, 0x42, 0x10, 0x30, 0x66, 0xDE, 0xCD);

                /// <summary>
                ///GUID for CVCFile grabber drivers    
                /// </summary>
                /// {202A953A-E736-11D0-AE79-00A024904C20}    
                public static readonly Guid CVCFILE_ID = new Guid(0x202A953A, 0xE736, 0x11D0, 0xAE, 0x79, 0x00, 0xA0, 0x24, 0x90, 0x4C, 0x20);

                /// <summary>
                ///GUID for AVIMPG grabber drivers    
                /// </summary>
                /// {670A346B-3576-4C37-BD66-7635589D19C2}    
                public static readonly Guid AVIMPG_ID = new Guid(0x670A346B, 0x3576, 0x4C37, 0xBD, 0x66, 0x76, 0x35, 0x58, 0x9D, 0x19, 0xC2);

                /// <summary>
                ///GUID for TCPIP grabber drivers    
                /// </summary>
                /// {44DA040D-E45D-4CC9-8B4E-04073CB91B05}    
                public static readonly Guid TCPIP_ID = new Guid(0x44DA040D, 0xE45D, 0x4CC9, 0x8B, 0x4E, 0x04, 0x07, 0x3C, 0xB9, 0x1B, 0x05);

                /// <summary>
                ///GUID for AVIMPG_CVB10 grabber drivers    
                /// </summary>
                /// {7DBE4A03-AD3D-4533-851F-61B4AE62C20E}    
                public static readonly Guid AVIMPG_CVB10_ID = new Guid(0x7DBE4A03, 0xAD3D, 0x4533, 0x85, 0x1F, 0x61, 0xB4, 0xAE, 0x62, 0xC2, 0x0E);

                /// <summary>
                ///GUID for ALEOARIES grabber drivers    
                /// </summary>
                /// {AE7BEDE6-28BE-4C7F-8E3A-593F1DE1C65E}    
                public static readonly Guid CVALEOARIES_ID = new Guid(0xAE7BEDE6, 0x28BE, 0x4C7F, 0x8E, 0x3A, 0x59, 0x3F, 0x1D, 0xE1, 0xC6, 0x5E);

                /// <summary>
                ///GUID for TE100 grabber drivers    
                /// </summary>
                /// {DE880937-120D-46E6-B668-878428AAFC7E}    
                public static readonly Guid TE100_ID = new Guid(0xDE880937, 0x120D, 0x46E6, 0xB6, 0x68, 0x87, 0x84, 0x28, 0xAA, 0xFC, 0x7E);

                /// <summary>
                ///GUID for GENICAM grabber drivers    
                /// </summary>
                /// {4DE1EBF3-D052-43AD-BC04-724502B5F371}    
                public static readonly Guid GENICAM_ID = new Guid(0x4DE1EBF3, 0xD052, 0x43AD, 0xBC, 0x04, 0x72, 0x45, 0x02, 0xB5, 0xF3, 0x71);

                /// <summary>
                ///GUID for MICROENABLE3 grabber drivers    
                /// </summary>
                /// {4DE1EBF3-D052-43AD-BC04-724502B5F371}    
                public static readonly Guid MICROENABLE3_ID = new Guid(0x4DE1EBF3, 0xD052, 0x43AD, 0xBC, 0x04, 0x72, 0x45, 0x02, 0xB5, 0xF3, 0x71);

                /// <summary>
                ///GUID for MicroUSB grabber drivers    
                /// </summary>
                /// {7F43FEBB-D94C-4CAB-B1AB-D0ADA281C209}    
                public static readonly Guid MICROUSB_ID = new Guid(0x7F43FEBB, 0xD94C, 0x4CAB, 0xB1, 0xAB, 0xD0, 0xAD, 0xA2, 0x81, 0xC2, 0x09);

                /// <summary>
                ///GUID for SISOME grabber drivers    
                /// </summary>
                /// {9D3BE2D8-5B10-4BCF-AFD0-85E36B7B5EC9}    
                public static readonly Guid SISOME_ID = new Guid(0x9D3BE2D8, 0x5B10, 0x4BCF, 0xAF, 0xD0, 0x85, 0xE3, 0x6B, 0x7B, 0x5E, 0xC9);

                /// <summary>
                ///GUID for VISION-RGB grabber drivers    
                /// </summary>
                /// {B1EFFC3F-5861-456D-86F9-BA3F4C76594E}    
                public static readonly Guid VISIONRGB_ID = new Guid(0xB1EFFC3F, 0x5861, 0x456D, 0x86, 0xF9, 0xBA, 0x3F, 0x4C, 0x76, 0x59, 0x4E);

                /// <summary>
                ///GUID for Phoenix grabber drivers    
                /// </summary>
                /// {E7801320-0EA0-40E4-B567-9082229D871F}    
                public static readonly Guid PHOENIX_ID = new Guid(0xE7801320, 0x0EA0, 0x40E4, 0xB5, 0x67, 0x90, 0x82, 0x22, 0x9D, 0x87, 0x1F);
            }
        }

        /// <summary>
        /// Camera-port selection on a single image handle. SetCamPort changes the port without
        /// returning a new image, whereas ICameraSelect2.CS2SetCamPort also returns a new image
        /// object.
        /// </summary>
        public class ICameraSelect
        {
            public static bool CanCameraSelect(Image.IMG img)
            {
                return DriverLib.CanCameraSelect((IntPtr)img);
            }

            public static int SetCamPort(
                Image.IMG img,
                int port,
                int imgToWait)
            {
                // port and imgToWait are forwarded unchanged. This wrapper does not check port
                // against the count from GetNumPorts.
                return
                    DriverLib.SetCamPort((IntPtr)img, port, imgToWait);
            }

            public static int GetNumPorts(
                Image.IMG img,
                out int numPorts)
            {
                // The port count is returned through numPorts, separate from the status result.
                // numPorts is meaningful only when the status shows success.
                return
                    DriverLib.GetNumPorts((IntPtr)img, out numPorts);
            }

            public static int GetCamPort(
                Image.IMG img,
                out int port)
            {
                // The current port number is written to port; the status is the method's return
                // value.
                return
                    DriverLib.GetCamPort((IntPtr)img, out port);
            }
        }

        /// <summary>
        /// Trigger-mode group: a capability test and a setter. There is no getter in this class, so
        /// the current mode cannot be read back through it.
        /// </summary>
        public class ITrigger
        {
            public static bool CanTrigger(Image.IMG img)
            {
                return DriverLib.CanTrigger((IntPtr)img);
            }

            public static int SetTriggerMode(
                Image.IMG img,
                TTriggerMode triggerMode)
            {
                // The enum is cast to int, so the named modes reach the native call as 0, 1 and 2.
                // Because C# allows any integer in an enum variable, an unnamed value such as
                // (TTriggerMode)7 is also forwarded as 7.
                return
                    DriverLib.SetTriggerMode((IntPtr)img, (int)triggerMode);
            }

            /// <summary>
            /// The native integer values of the trigger modes accepted by SetTriggerMode.
            /// </summary>
            public enum TTriggerMode
            {
                CVC_C_TRIGGER_DISABLE = 0,
                CVC_C_TRIGGER_FIELD = 1,
                CVC_C_TRIGGER_ASYNCRON = 2
            }
        }

        /// <summary>
        /// Ping-pong acquisition group. Each method is a single native call on the image handle,
        /// and this class enforces no order among StartPingPong, UpdatePingPong, WaitPingPong and
        /// NextImage.
        /// </summary>
        public class IPingPong
        {
            public static bool CanPingPong(Image.IMG img)
            {
                return DriverLib.CanPingPong((IntPtr)img);
            }

            public static int StartPingPong(Image.IMG img)
            {
                return DriverLib.StartPingPong((IntPtr)img);
            }

            public static int UpdatePingPong(Image.IMG img)
            {
                return DriverLib.UpdatePingPong((IntPtr)img);
            }

            public static int WaitPingPong(
                Image.IMG img,
                int timeOut)
            {
                // timeOut is reinterpreted as uint in the same way as in IGrabber.SetTimeout, so
                // -1 arrives as 4294967295.
                return
                    DriverLib.WaitPingPong((IntPtr)img, (uint)timeOut);
            }

            public static int NextImage(
                Image.IMG img,
                int timeOut)
            {
                // Uses the same int-to-uint timeout conversion as WaitPingPong.
                return
                    DriverLib.NextImage((IntPtr)img, (uint)timeOut);
            }
        }

        /// <summary>
        /// Board selection that keeps the same image handle. IBoardSelect2.BS2SetBoard, by
        /// contrast, returns a new image.
        /// </summary>
        public class IBoardSelect
        {
            public static bool CanBoardSelect(Image.IMG img)
            {
                return DriverLib.CanBoardSelect((IntPtr)img);
            }

            public static int SetBoard(Image.IMG img, int board)
            {
                // board is forwarded without a range check in this wrapper.
                return DriverLib.SetBoard((IntPtr)img, board);
            }

            public static int GetBoard(Image.IMG img, out int board)
            {
                return DriverLib.GetBoard((IntPtr)img, out board);
            }
        }

        /// <summary>
        /// Line-scan acquisition and settings. Setters and getters mostly come in pairs, the Range
        /// getters report min and max for a setting, and LSSnap and LSGrab take three callback
        /// delegates.
        /// </summary>
        public class ILineScan
        {
            public static int LSSnap(
                Image.IMG img,
                LSBLOCKCALLBACK cbBlock,
                LSIMAGECALLBACK cbImage,
                LSERRORCALLBACK cbLSError,
                IntPtr pPrivate)
            {
                // The three callbacks and pPrivate are forwarded unchanged. This class stores no
                // reference to the delegates, so keeping them alive for as long as they may be
                // called is up to the caller. Each of the three delegate types declares its own
                // pPrivate parameter.
                return
                    DriverLib.LSSnap((IntPtr)img, cbBlock, cbImage, cbLSError, pPrivate);
            }

            public static int LSGrab(
                Image.IMG img,
                LSBLOCKCALLBACK cbBlock,
                LSIMAGECALLBACK cbImage,
                LSERRORCALLBACK cbLSError,
                IntPtr pPrivate)
            {
                // Takes the same arguments as LSSnap and differs only in which native entry point
                // receives them.
                return
                    DriverLib.LSGrab((IntPtr)img, cbBlock, cbImage, cbLSError, pPrivate);
            }

            public static bool CanLineScan(Image.IMG img)
            {
                return DriverLib.CanLineScan((IntPtr)img);
            }

            public static int LSGetLineRateRange(
                Image.IMG img,
                out int min,
                out int max)
            {
                // Shape shared by every Range getter in this class: min and max come back through
                // out parameters. The matching setters do not compare their argument against these
                // bounds in this wrapper.
                return
                    DriverLib.LSGetLineRateRange((IntPtr)img, out min, out max);
            }

            public static int LSGetLineRate(
                Image.IMG img,
                out int lineRate)
            {
                return
                    DriverLib.LSGetLineRate((IntPtr)img, out lineRate);
            }

            public static int LSSetLineRate(
                Image.IMG img,
                int lineRate)
            {
                // lineRate is forwarded as an int, without scaling or validation.
                return
                    DriverLib.LSSetLineRate((IntPtr)img, lineRate);
            }

            public static int LSGetExposureTimeRange(
                Image.IMG img,
                out int min,
                out int max)
            {
                return
                    DriverLib.LSGetExposureTimeRange((IntPtr)img, out min, out max);
            }

            public static int LSGetExposureTime(
                Image.IMG img,
                out int exposureTime)
            {
                return
                    DriverLib.LSGetExposureTime((IntPtr)img, out exposureTime);
            }

            public static int LSSetExposureTime(
                Image.IMG img,
                int exposureTime)
            {
                // exposureTime is forwarded unchanged. Any bounds check against
                // LSGetExposureTimeRange is left to the native call.
                return
                    DriverLib.LSSetExposureTime((IntPtr)img, exposureTime);
            }

            public static int LSGetExSyncPol(
                Image.IMG img,
                out LSPolarity pol)
            {
                // The initial value is only a placeholder; the out argument receives the native
                // integer.
                int iPol = (int)LSPolarity.CVC_LS_POLMAXMODES;
                int status = DriverLib.LSGetExSyncPol((IntPtr)img, out iPol);
                // A direct cast, so a native integer outside 0..2 becomes an unnamed LSPolarity
                // value rather than an error. For example, 5 yields (LSPolarity)5.
                pol = (LSPolarity)iPol;
                return status;
            }

            public static int LSSetExSyncPol(
                Image.IMG img,
                LSPolarity pol)
            {
                return
                    DriverLib.LSSetExSyncPol((IntPtr)img, (int)pol);
            }

            public static int LSGetPrinPol(
                Image.IMG img,
                out LSPolarity pol)
            {
                // Works the same way as LSGetExSyncPol: the placeholder is replaced by the native
                // value, which is then cast straight to LSPolarity.
                int iPol = (int)LSPolarity.CVC_LS_POLMAXMODES;
                int status = DriverLib.LSGetPrinPol((IntPtr)img, out iPol);
                pol = (LSPolarity)iPol;
                return status;
            }

            public static int LSSetPrinPol(
                Image.IMG img,
                LSPolarity pol)
            {
                return
                    DriverLib.LSSetPrinPol((IntPtr)img, (int)pol);
            }

            public static int LSGetImageWidthRange(
                Image.IMG img,
                out int min,
                out int max)
            {
                return
                    DriverLib.LSGetImageWidthRange((IntPtr)img, out min, out max);
            }

            public static int LSGetImageWidth(
                Image.IMG img,
                out int start,
                out int width)
            {
                // Start and width come back together. Because LSSetImageWidth also takes both,
                // changing only the width means reading start here and passing it back unchanged.
                return
                    DriverLib.LSGetImageWidth((IntPtr)img, out start, out width);
            }

            public static int LSSetImageWidth(
                Image.IMG img,
                int start,
                int width)
            {
                return
                    DriverLib.LSSetImageWidth((IntPtr)img, start, width);
            }

            public static int LSGetBlocksPerFrameRange(
                Image.IMG img,
                out int min,
                out int max)
            {
                return
                    DriverLib.LSGetBlocksPerFrameRange((IntPtr)img, out min, out max);
            }

            public static int LSGetBlocksPerFrame(
                Image.IMG img,
                out int numBlocks)
            {
                return
                    DriverLib.LSGetBlocksPerFrame((IntPtr)img, out numBlocks);
            }

            public static int LSSetBlocksPerFrame(
                Image.IMG img,
                int numBlocks)
            {
                // numBlocks is forwarded unchanged; LSGetBlocksPerFrameRange reports the bounds.
                return
                    DriverLib.LSSetBlocksPerFrame((IntPtr)img, numBlocks);
            }

            public static int LSGetImageHeight(
                Image.IMG img,
                out int lines)
            {
                return
                    DriverLib.LSGetImageHeight((IntPtr)img, out lines);
            }

            public static int LSSetImageHeight(
                Image.IMG img,
                int lines)
            {
                // lines is forwarded as given; the wrapper does not check it.
                return
                    DriverLib.LSSetImageHeight((IntPtr)img, lines);
            }

            public static int LSGetLineTriggerMode(
                Image.IMG img,
                out LSLineTriggerMode mode)
            {
                // The placeholder is overwritten by the out call, and the native integer is then
                // cast to LSLineTriggerMode without a range check.
                int iMode = (int)LSLineTriggerMode.CVC_LS_LINETRIGGERMAXMODES;
                int status = DriverLib.LSGetLineTriggerMode((IntPtr)img, out iMode);
                mode = (LSLineTriggerMode)iMode;
                return status;
            }

            public static int LSSetLineTriggerMode(
                Image.IMG img,
                LSLineTriggerMode mode)
            {
                // The enum is cast to int, so CVC_LS_FREERUN is sent as 0 and CVC_LS_EXTTRIGGER as
                // 1.
                return
                    DriverLib.LSSetLineTriggerMode((IntPtr)img, (int)mode);
            }

            public static int LSFreeze(Image.IMG img)
            {
                return DriverLib.LSFreeze((IntPtr)img);
            }

            public static int LSStatus(
                Image.IMG img,
                out int status)
            {
                // Two separate integers: the return value is the call's result, while the out
                // parameter status carries the line-scan status value from the native side.
                return DriverLib.LSStatus((IntPtr)img, out status);
            }

            /// <summary>
            /// Block callback: it receives pending-block count, start line, line count, a
            /// last-block flag and the caller's pPrivate, and returns a bool to the native caller.
            /// </summary>
            public delegate bool LSBLOCKCALLBACK(
                int numBlocksPending,
                int startLine,
                int numLines,
                bool lastBlck,
                IntPtr pPrivate);

            /// <summary>
            /// Error callback: it receives an LSErrorCodes value, one extra integer and pPrivate.
            /// </summary>
            public delegate bool LSERRORCALLBACK(
                LSErrorCodes lsErrorNumber,
                int data, IntPtr pPrivate);

            /// <summary>
            /// Image callback: it receives the number of pending images, the line count and
            /// pPrivate.
            /// </summary>
            public delegate bool LSIMAGECALLBACK(
                int numImagesPending,
                int numLines,
                IntPtr pPrivate);

            /// <summary>
            /// As in the two enums below, the ...MAX... member equals the count of the members
            /// before it. Here CVC_LS_ERRORMAXCODES is 2, matching the two codes 0 and 1.
            /// </summary>
            public enum LSErrorCodes
            {
                CVC_LS_OK = 0,
                CVC_LS_OVERRUN = 0x00000001,
                CVC_LS_ERRORMAXCODES = 0x00000002
            }

            public enum LSLineTriggerMode
            {
                CVC_LS_FREERUN = 0,
                CVC_LS_EXTTRIGGER = 0x00000001,
                CVC_LS_LINETRIGGERMAXMODES = 0x00000002
            }

            public enum LSPolarity
            {
                CVC_LS_LO = 0,
                CVC_LS_HI = 0x0001,
                CVC_LS_POLMAXMODES = 0x0002
            }
        }

        /// <summary>
        /// Basic digital I/O group. The bit calls work on a single line chosen by num, and the
        /// Dword calls move 32-bit values that this wrapper reinterprets between uint and int.
        /// </summary>
        public class IBasicDigIO
        {
            public static bool CanBasicDIO(Image.IMG img)
            {
                return DriverLib.CanBasicDIO((IntPtr)img);
            }

            public static int BDIOGetNumInputs(
                Image.IMG img,
                out int num)
            {
                // The input count is written to num, and that count is separate from the returned
                // status.
                return
                    DriverLib.BDIOGetNumInputs((IntPtr)img, out num);
            }

            public static int BDIOGetNumOutputs(
                Image.IMG img,
                out int num)
            {
                return
                    DriverLib.BDIOGetNumOutputs((IntPtr)img, out num);
            }

            public static int BDIOGetInBit(
                Image.IMG img,
                int num,
                out int bit)
            {
                // num selects which input bit to read; the bit's value comes back as an int.
                return
                    DriverLib.BDIOGetInBit((IntPtr)img, num, out bit);
            }

            public static int BDIOGetInDword(
                Image.IMG img,
                int num,
                out int val)
            {
                uint iVal;
                // The native call fills a uint, and the cast reinterprets it as int in the default
                // unchecked context. For example, 0x80000000 becomes -2147483648 and 0xFFFFFFFF
                // becomes -1, with all 32 bits kept.
                int status = DriverLib.BDIOGetInDword((IntPtr)img, num, out iVal);
                val = (int)iVal;
                return status;
            }

            public static int BDIOGetOutBit(
                Image.IMG img,
                int num,
                out int bit)
            {
                return
                    DriverLib.BDIOGetOutBit((IntPtr)img, num, out bit);
            }

            public static int BDIOGetOutDword(
                Image.IMG img,
                int num,
                out int val)
            {
                uint iVal;
                // Uses the same uint-to-int reinterpretation as BDIOGetInDword.
                int status = DriverLib.BDIOGetOutDword((IntPtr)img, num, out iVal);
                val = (int)iVal;
                return status;
            }

            public static int BDIOSetOutBit(
                Image.IMG img,
                int num,
                int val)
            {
                // val is forwarded as an int; this wrapper does not restrict it to 0 or 1.
                return
                    DriverLib.BDIOSetOutBit((IntPtr)img, num, val);
            }

            public static int BDIOSetOutDword(
                Image.IMG img,
                int num,
                int val,
                int mask)
            {
                // val and mask are reinterpreted as uint, so all 32 bits pass through. For
                // example, a mask of -1 arrives as 0xFFFFFFFF.
                return
                    DriverLib.BDIOSetOutDword((IntPtr)img, num, (uint)val, (uint)mask);
            }
        }

        /// <summary>
        /// Second-generation acquisition group, to which the obsolete IGrabber.Grab points. G2Grab,
        /// G2Wait and G2Freeze are each single native calls, and this class enforces no order
        /// between them.
        /// </summary>
        public class IGrab2
        {
            public static bool CanGrab2(Image.IMG img)
            {
                return DriverLib.CanGrab2((IntPtr)img);
            }

            public static int G2Grab(Image.IMG img)
            {
                return DriverLib.G2Grab((IntPtr)img);
            }

            public static int G2Wait(Image.IMG img)
            {
                return DriverLib.G2Wait((IntPtr)img);
            }

            public static int G2Freeze(
                Image.IMG img,
                bool kill)
            {
                // kill is forwarded as a bool; how the freeze uses it is decided by the native
                // call.
                return
                    DriverLib.G2Freeze((IntPtr)img, kill);
            }

            public static int G2GetGrabStatus(
                Image.IMG img,
                TGrabInfoCMD requestType,
                out double requestAnswer)
            {
                // The request type is cast to int, and every answer comes back as a double,
                // including counts and flags. Check the status before casting the answer to an
                // integer.
                return
                    DriverLib.G2GetGrabStatus((IntPtr)img, (int)requestType,
                                              out requestAnswer);
            }

            /// <summary>
            /// Codes 0 to 8 and 10 to 22 are named, and no member has the value 9. The value sent
            /// is the enum's integer.
            /// </summary>
            public enum TGrabInfoCMD
            {
                GRAB_INFO_NUMBER_IMAGES_AQCUIRED = 0,
                GRAB_INFO_NUMBER_IMAGES_LOST = 1,
                GRAB_INFO_NUMBER_IMAGES_LOST_LOCKED = 2,
                GRAB_INFO_NUMBER_IMAGES_LOCKED = 3,
                GRAB_INFO_NUMBER_IMAGES_PENDING = 4,
                GRAB_INFO_GRAB_ACTIVE = 5,
                GRAB_INFO_TIMESTAMP = 6,
                GRAB_INFO_NUMBER_TRIGGERS_LOST = 7,
                GRAB_INFO_CAMERA_DETECTED = 8,
                G2INFO_NumBuffersPending = 10,
                G2INFO_NumBuffersDelivered = 11,
                G2INFO_NumBuffersCorrupt = 12,
                G2INFO_NumBuffersCorruptOnDelivery = 13,
                G2INFO_NumBuffersLost = 14,
                G2INFO_NumBuffersLostLocked = 15,
                G2INFO_NumBuffersAcquired = 16,
                G2INFO_NumBuffersQueued = 17,
                G2INFO_NumBuffersAnnounced = 18,
                G2INFO_NumBuffersInIncompleteList = 19,
                G2INFO_NumPacketsReceived = 20,
                G2INFO_NumResends = 21,
                G2INFO_NumBuffersLocked = 22
            }
        }

        /// <summary>
        /// Ring-buffer group. Buffers are addressed by index, and RBNumBuffer can return a new
        /// image. RBLockMode and RBNumBuffer each take a command enum selecting get, set or
        /// validate.
        /// </summary>
        public class IRingBuffer
        {
            /// <summary>
            /// Information codes for RBGetRingBufferInfo, sent as 0, 1 and 2.
            /// </summary>
            public enum TRingbufferInfoCMD
            {
                RINGBUFFER_INFO_TIMESTAMP = 0,
                RINGBUFFER_INFO_TAG = 1,
                RINGBUFFER_INFO_LOCKED = 2
            }

            /// <summary>
            /// Lock modes exchanged with RBLockMode as the integers 0 to 3.
            /// </summary>
            public enum TRingbufferLockmode
            {
                RINGBUFFER_LOCKMODE_AUTO = 0,
                RINGBUFFER_LOCKMODE_OFF = 1,
                RINGBUFFER_LOCKMODE_ON = 2,
                RINGBUFFER_LOCKMODE_INVALID = 3
            }

            /// <summary>
            /// The members have no explicit values, so GET, SET and VALIDATE are 0, 1 and 2.
            /// TRingbufferNumbufferCMD below follows the same pattern.
            /// </summary>
            public enum TRingbufferLockmodeCMD
            {
                RINGBUFFER_LOCKMODE_CMD_GET,
                RINGBUFFER_LOCKMODE_CMD_SET,
                RINGBUFFER_LOCKMODE_CMD_VALIDATE
            }

            public enum TRingbufferNumbufferCMD
            {
                RINGBUFFER_NUMBUFFER_CMD_GET,
                RINGBUFFER_NUMBUFFER_CMD_SET,
                RINGBUFFER_NUMBUFFER_CMD_VALIDATE
            }

            public static bool CanRingBuffer(Image.IMG img)
            {
                return DriverLib.CanRingBuffer((IntPtr)img);
            }

            public static int RBNumBuffer(
                Image.IMG img,
                TRingbufferNumbufferCMD action,
                ref int num,
                out Image.IMG imgNew)
            {
                // The pointer starts at IntPtr.Zero and is overwritten by the out argument of the
                // native call.
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.RBNumBuffer((IntPtr)img,
                                                   (int)action,
                                                   ref num,
                                                   out out_imgNew);
                // imgNew is built by explicit conversion from whatever pointer came back, even
                // when status reports a failure.
                imgNew = (Image.IMG)out_imgNew;
                return status;
            }

            public static int RBNumBuffer(
                Image.IMG img,
                TRingbufferNumbufferCMD action,
                ref int num,
                out Cvb.SharedImg imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.RBNumBuffer((IntPtr)img,
                                                   (int)action,
                                                   ref num,
                                                   out out_imgNew);
                // This overload differs from the one above only in wrapping the pointer in a
                // SharedImg constructed with false.
                imgNew = new Cvb.SharedImg(out_imgNew, false);
                return status;
            }

            public static int RBUnlock(
                Image.IMG img,
                int bufferIndex)
            {
                // bufferIndex is forwarded unchanged, with no range check against the buffer
                // count.
                return
                    DriverLib.RBUnlock((IntPtr)img, bufferIndex);
            }

            public static int RBLockMode(
                Image.IMG img,
                TRingbufferLockmodeCMD lockModeCmd,
                ref TRingbufferLockmode mode)
            {
                // The enum travels through an int. For example, a GET command with mode AUTO (0)
                // goes in as 0, and if the native side writes back 2, the caller's variable
                // becomes RINGBUFFER_LOCKMODE_ON.
                int iMode = (int)mode;
                int status = DriverLib.RBLockMode((IntPtr)img, (int)lockModeCmd, ref iMode);
                mode = (TRingbufferLockmode)iMode;
                return status;
            }

            public static int RBIsLocked(
                Image.IMG img,
                int bufferIndex,
                out bool isLocked)
            {
                // isLocked is meaningful only when the returned status indicates success.
                return
                    DriverLib.RBIsLocked((IntPtr)img, bufferIndex, out isLocked);
            }

            public static int RBGetBufferImage(
                Image.IMG img,
                int bufferIndex,
                out Image.IMG newImg)
            {
                IntPtr out_newImg = IntPtr.Zero;
                int status = DriverLib.RBGetBufferImage((IntPtr)img,
                                                        bufferIndex,
                                                        out out_newImg);
                // The out image is built from the returned pointer whatever the status.
                newImg = (Image.IMG)out_newImg;
                return status;
            }

            public static int RBGetBufferImage(
                Image.IMG img,
                int bufferIndex,
                out Cvb.SharedImg newImg)
            {
                IntPtr out_newImg = IntPtr.Zero;
                int status = DriverLib.RBGetBufferImage((IntPtr)img,
                                                        bufferIndex,
                                                        out out_newImg);
                // The SharedImg variant follows the same flow as above.
                newImg = new Cvb.SharedImg(out_newImg, false);
                return status;
            }

            public static int RBBufferSeq(
                Image.IMG img,
                int sequenceIndex,
                out int bufferIndex)
            {
                // Translates a sequence position into a buffer index, which can then be used with
                // RBGetBufferImage or RBUnlock.
                return
                    DriverLib.RBBufferSeq((IntPtr)img, sequenceIndex,
                                          out bufferIndex);
            }

            public static int RBGetRingBufferInfo(
                Image.IMG img,
                int bufferIndex,
                TRingbufferInfoCMD requestedInformation,
                out double info)
            {
                // The answer arrives as a double for every info code, as in
                // IGrab2.G2GetGrabStatus.
                return
                    DriverLib.RBGetRingBufferInfo((IntPtr)img, bufferIndex,
                                                  (int)requestedInformation,
                                                  out info);
            }
        }

        /// <summary>
        /// Property-change notifications. A delegate is registered and later unregistered for an
        /// image, and this class stores nothing between the two calls.
        /// </summary>
        public class IPropertyChange
        {
            public static bool CanPropertyChange(Image.IMG img)
            {
                return DriverLib.CanPropertyChange((IntPtr)img);
            }

            public static int PCRegisterCallBack(
                Image.IMG img,
                CVBDRIVER_PROPERTYCHANGE_CB driverCB,
                IntPtr pPrivate)
            {
                // The delegate and pPrivate are forwarded unchanged. No reference to driverCB is
                // kept here, so the caller must keep it alive and must have it at hand to pass to
                // PCUnRegisterCallBack.
                return
                    DriverLib.PCRegisterCallBack((IntPtr)img, driverCB, pPrivate);
            }

            public static int PCUnRegisterCallBack(
                Image.IMG img,
                CVBDRIVER_PROPERTYCHANGE_CB driverCB)
            {
                // Unregistration takes a delegate rather than a cookie, so the caller must still
                // hold the delegate it registered.
                return
                    DriverLib.PCUnRegisterCallBack((IntPtr)img, driverCB);
            }

            /// <summary>
            /// Callback signature: the reason for the call comes in, answer is passed by ref so the
            /// callback can write a reply, and two reserved ints follow pPrivate.
            /// </summary>
            public delegate bool CVBDRIVER_PROPERTYCHANGE_CB(
                TImagePropChangeReason reasonForCall,
                ref TImagePropChangeAnswer answer,
                IntPtr pPrivate,
                int reserved1,
                int reserved2);

            /// <summary>
            /// The OK value is 0 and CANCEL takes the next implicit value, 1.
            /// </summary>
            public enum TImagePropChangeAnswer
            {
                IMAGEPROPCHANGE_ANSWER_OK = 0,
                IMAGEPROPCHANGE_ANSWER_CANCEL
            }

            /// <summary>
            /// The reasons are numbered implicitly from 0 to 3 in declaration order.
            /// </summary>
            public enum TImagePropChangeReason
            {
                IMAGEPROPCHANGE_REASON_BEFORE_IMAGE_CHANGE = 0,
                IMAGEPROPCHANGE_REASON_AFTER_IMAGE_CHANGE,
                IMAGEPROPCHANGE_REASON_NEW_IMAGESIZE,
                IMAGEPROPCHANGE_REASON_TIMEOUT
            }
        }

        /// <summary>
        /// Image size and offset control. IRImageSize can hand back a new image, while
        /// IRImageOffset only exchanges the offsets through ref parameters.
        /// </summary>
        public class IImageRect
        {
            /// <summary>
            /// GET is 0 and each following member counts up by one, so CHECK is 5. The trailing
            /// comma is allowed by C# and adds no member.
            /// </summary>
            public enum TImageRectCMD
            {
                IMAGERECT_CMD_GET = 0,
                IMAGERECT_CMD_SET_AUTODELETE,
                IMAGERECT_CMD_VALIDATE,
                IMAGERECT_CMD_SET,
                IMAGERECT_CMD_RESET,
                IMAGERECT_CMD_CHECK,
            }

            public static bool CanImageRect(Image.IMG img)
            {
                return DriverLib.CanImageRect((IntPtr)img);
            }

            public static int IRImageSize(
                Image.IMG img,
                TImageRectCMD action,
                ref int width,
                ref int height,
                out Image.IMG imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                // width and height are passed by ref, so on return they hold whatever the native
                // call left in them, whether that is the requested or the current size.
                int status = DriverLib.IRImageSize((IntPtr)img,
                                                   (int)action,
                                                   ref width,
                                                   ref height,
                                                   out out_imgNew);
                // imgNew is built from the returned pointer whether or not a new image was
                // produced.
                imgNew = (Image.IMG)out_imgNew;
                return status;
            }

            public static int IRImageSize(
                Image.IMG img,
                TImageRectCMD action,
                ref int width,
                ref int height,
                out Cvb.SharedImg imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.IRImageSize((IntPtr)img,
                                                   (int)action,
                                                   ref width,
                                                   ref height,
                                                   out out_imgNew);
                // The SharedImg overload is identical apart from this final wrapping.
                imgNew = new Cvb.SharedImg(out_imgNew, false);
                return status;
            }

            public static int IRImageOffset(
                Image.IMG img,
                TImageRectCMD action,
                ref int xOffset,
                ref int yOffset)
            {
                // The offsets are passed by ref in both directions; the action code decides what
                // the native call does with them.
                return
                    DriverLib.IRImageOffset((IntPtr)img, (int)action,
                                            ref xOffset, ref yOffset);
            }
        }

        /// <summary>
        /// Software trigger: a capability test and a single call that sends trigID unchanged.
        /// </summary>
        public class ISoftwareTrigger
        {
            public static bool CanSoftwareTrigger(Image.IMG img)
            {
                return
                    DriverLib.CanSoftwareTrigger((IntPtr)img);
            }

            public static int STTrigger(
                Image.IMG img,
                int trigID)
            {
                return
                    DriverLib.STTrigger((IntPtr)img, trigID);
            }
        }

        /// <summary>
        /// Device control. Command words pack an operation into the top 4 bits and a parameter
        /// number into the low 28 bits. DCStrCommand and DCBinaryCommand send those words with
        /// string or raw buffer data.
        /// </summary>
        public class IDeviceControl
        {
            /// <remarks>
            /// Creates a control command by the specified operation (read/write/info/etc.)
            /// and parameter number.
            /// </remarks>
            public static int DeviceCtrlCmd(int parameter, DC_OPERATION op)
            {
                // Masks each part and ORs them together. For example, parameter 5 with SET gives
                // 0x00000005 | 0x10000000 = 0x10000005. A parameter wider than 28 bits loses its
                // top bits, so 0x1FFFFFFF becomes 0x0FFFFFFF and cannot change the operation.
                return (parameter & (int)DC_OPERATION.PARAM_MASK)
                    | ((int)op & (int)DC_OPERATION.OPERATION_MASK);
            }

            /// <remarks>Extracts the operation code from the specified command.</remarks>
            /// <param name="cmd">Control command calculated by calling DeviceCtrlCmd</param>
            public static DC_OPERATION DeviceCtrlOperation(int cmd)
            {
                // Keeps only the top 4 bits. For 0x10000005 this gives 0x10000000, which is SET. A
                // top nibble that matches no named member yields an unnamed DC_OPERATION value.
                return (DC_OPERATION)(cmd & (int)DC_OPERATION.OPERATION_MASK);
            }

            /// <remarks>Extracts the parameter from the specified command.</remarks>
            /// <param name="cmd">Control command calculated by calling DeviceCtrlCmd.</param>
            public static int DeviceCtrlParam(int cmd)
            {
                // Keeps the low 28 bits, so 0x10000005 gives 5. This is the inverse of
                // DeviceCtrlCmd for parameters that fit in 28 bits.
                return cmd & (int)DC_OPERATION.PARAM_MASK;
            }

            /// <remarks>Identifies the image as a device control image.</remarks>
            /// <param name="img">Handle of the image, returned by CreateImage.</param>
            /// <returns>True, if the image is a device control image.</returns>
            public static bool CanDeviceControl(Image.IMG img)
            {
                return DriverLib.CanDeviceControl((IntPtr)img);
            }

            /// <remarks>Retrieves or sets certain state variables in a string value.</remarks>
            /// <param name="img">Handle of the image, returned by CreateImage.</param> 
            /// <param name="cmd">DeviceControl command.</param>
            /// <param name="inString">Device control input data.</param> 
            /// <param name="outString">Device control output data or null if none is returned.</param>
            /// <returns>If the function fails, it returns a C_* error code.</returns>
            /// <remarks>
            /// This function calculates the necessary size of the output string. A second call copies the output
            /// string.
            /// </remarks>
            public static int DCStrCommand(
                Image.IMG img,
                int cmd,
                string inString,
                out string outString)
            {
                // Receives the size reported by the first call. inString must be non-null because
                // its Length, the count of UTF-16 characters, is passed as the input length on
                // both calls.
                IntPtr out_outCount;

                // First, we ask for the output count.
                int status = DriverLib.DCStrCommand((IntPtr)img, cmd, inString, (IntPtr)inString.Length, IntPtr.Zero, out out_outCount);

                // The out_outCount should now contain the size of the output that must be allocated before we
                // call the function again.
                if ((int)out_outCount <= 0)
                {
                    // With no output size reported, outString is null, not empty, and the first
                    // call's status is returned.
                    outString = null;
                    return status;
                }

                // One more character than reported is allocated. For example, a reported count of
                // 20 gives a capacity of 21.
                StringBuilder sbOut = new StringBuilder((int)out_outCount + 1);

                // The second call replaces status, so when output exists the first call's status
                // is discarded. The count goes in by ref.
                status = DriverLib.DCStrCommand((IntPtr)img, cmd, inString, (IntPtr)inString.Length, sbOut, ref out_outCount);

                outString = sbOut.ToString();
                return status;
            }

            /// <summary>
            /// Retrieves or sets a custom device control 
            /// </summary>
            /// <param name="img">Handle of the image, returned by CreateImage</param>
            /// <param name="cmd">DeviceControl command</param>
            /// <param name="inBuf">Device control input data</param>
            /// <param name="inBufSize">Size of the in buffer</param>
            /// <param name="outBuf">Device control output data</param>
            /// <param name="outBufSize">Size of the out buffer</param>
            /// <returns>If the function fails, it returns a C_* error code</returns>
            public static int DCBinaryCommand(
                Image.IMG img,
                int cmd,
                IntPtr inBuf,
                IntPtr inBufSize,
                IntPtr outBuf,
                ref IntPtr outBufSize)
            {
                // Pure forwarding. The caller owns both buffers and their sizes, and outBufSize is
                // passed by ref so the native call can change it.
                return
                    DriverLib.DCBinaryCommand((IntPtr)img, cmd, inBuf,
                                              inBufSize, outBuf, ref outBufSize);
            }

            public static int DCBinaryCommand(
                Image.IMG img,
                int cmd,
                IntPtr inBuf,
                Int32 inBufSize,
                IntPtr outBuf,
                ref IntPtr outBufSize)
            {
                // Widens the 32-bit size to IntPtr and calls the IntPtr overload, so both
                // overloads reach the same native call.
                return
                    DCBinaryCommand(img, cmd, inBuf,
                                              new IntPtr(inBufSize), outBuf, ref outBufSize);
            }

            /// <summary>
            /// Operation codes occupy the top 4 bits, 0x0 to 0x4 in the named members. The two
            /// masks split a command word for DeviceCtrlCmd, DeviceCtrlOperation and
            /// DeviceCtrlParam.
            /// </summary>
            public enum DC_OPERATION
            {
                GET = 0,
                SET = 0x10000000,
                GETMIN = 0x20000000,
                GETMAX = 0x30000000,
                VERIFY = 0x40000000,

                /// <summary>
                /// 0xF0000000 is larger than int.MaxValue, so it needs unchecked to fit the
                /// int-backed enum. The stored value is -268435456, and its bit pattern is
                /// unchanged.
                /// </summary>
                OPERATION_MASK = unchecked((int)0xF0000000),
                PARAM_MASK = 0x0FFFFFFF
            }
        }

        /// <summary>
        /// Board selection that returns a new image from BS2SetBoard, unlike IBoardSelect.SetBoard.
        /// </summary>
        public class IBoardSelect2
        {
            public static bool CanBoardSelect2(Image.IMG img)
            {
                return DriverLib.CanBoardSelect2((IntPtr)img);
            }

            public static int BS2GetNumBoards(
                Image.IMG img,
                out int numBoards)
            {
                // The board count arrives through numBoards, separate from the status.
                return
                    DriverLib.BS2GetNumBoards((IntPtr)img, out numBoards);
            }

            public static int BS2GetBoard(
                Image.IMG img,
                out int curBoard)
            {
                return DriverLib.BS2GetBoard((IntPtr)img, out curBoard);
            }

            public static int BS2SetBoard(
                Image.IMG img,
                int newBoard,
                out Image.IMG imgNew)
            {
                // Starts as IntPtr.Zero and is then set by the native call's out argument.
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.BS2SetBoard((IntPtr)img,
                                                   newBoard,
                                                   out out_imgNew);
                // imgNew is assigned from the returned pointer whatever the status, so check the
                // status before using it. The SharedImg overload below does the same with a
                // SharedImg wrapper.
                imgNew = (Image.IMG)out_imgNew;
                return status;
            }

            public static int BS2SetBoard(
                Image.IMG img,
                int newBoard,
                out Cvb.SharedImg imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.BS2SetBoard((IntPtr)img,
                                                   newBoard,
                                                   out out_imgNew);
                imgNew = new Cvb.SharedImg(out_imgNew, false);
                return status;
            }
        }

        /// <summary>
        /// Camera-port selection that returns a new image from CS2SetCamPort, unlike
        /// ICameraSelect.SetCamPort.
        /// </summary>
        public class ICameraSelect2
        {
            public static bool CanCameraSelect2(Image.IMG img)
            {
                return DriverLib.CanCameraSelect2((IntPtr)img);
            }

            public static int CS2GetNumPorts(
                Image.IMG img,
                out int numPorts)
            {
                return
                    DriverLib.CS2GetNumPorts((IntPtr)img, out numPorts);
            }

            public static int CS2GetCamPort(
                Image.IMG img,
                out int curPort)
            {
                return DriverLib.CS2GetCamPort((IntPtr)img, out curPort);
            }

            public static int CS2SetCamPort(
                Image.IMG img,
                int port,
                int imgToWait,
                out Image.IMG imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                // port and imgToWait are forwarded unchanged, and the new image pointer comes back
                // through out_imgNew.
                int status = DriverLib.CS2SetCamPort((IntPtr)img, port,
                                                     imgToWait, out out_imgNew);
                // imgNew is built from the pointer even on failure; test the status first.
                imgNew = (Image.IMG)out_imgNew;
                return status;
            }

            /// <summary>
            /// Changes the port of the currently selected camera.
            /// </summary>
            /// <param name="img">Handle returned by IDevice.</param>
            /// <param name="port">New port.</param>
            /// <param name="imgToWait">Controls the action if an image is incomplete in the ring buffer.</param>
            /// <param name="imgNew">Out parameter that returns the new image object.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int CS2SetCamPort(
                Image.IMG img,
                int port,
                int imgToWait,
                out Cvb.SharedImg imgNew)
            {
                IntPtr out_imgNew = IntPtr.Zero;
                int status = DriverLib.CS2SetCamPort((IntPtr)img, port,
                                                     imgToWait, out out_imgNew);
                // Follows the same flow as the overload above, except that the pointer is wrapped
                // in a SharedImg constructed with false.
                imgNew = new Cvb.SharedImg(out_imgNew, false);
                return status;
            }
        }

        /// <summary>
        /// Reads the node map attached to an image handle. Device-level access to several named
        /// node maps is in INodeMapHandle2.
        /// </summary>
        public class INodeMapHandle
        {
            public static bool CanNodeMapHandle(Image.IMG img)
            {
                return
                    DriverLib.CanNodeMapHandle((IntPtr)img);
            }

            public static int NMHGetNodeMap(
                Image.IMG img,
                out GenApi.NODEMAP NodeMap)
            {
                IntPtr out_NodeMap = IntPtr.Zero;
                int status = DriverLib.NMHGetNodeMap((IntPtr)img, out out_NodeMap);
                // The node map is built by explicit conversion from the returned pointer whatever
                // the status.
                NodeMap = (GenApi.NODEMAP)out_NodeMap;
                return status;
            }

            public static int NMHGetNodeMap(
                Image.IMG img,
                out Cvb.SharedNodeMap NodeMap)
            {
                IntPtr out_NodeMap = IntPtr.Zero;
                int status = DriverLib.NMHGetNodeMap((IntPtr)img, out out_NodeMap);
                // Same call as above; the pointer goes into a SharedNodeMap constructed with
                // false.
                NodeMap = new Cvb.SharedNodeMap(out_NodeMap, false);
                return status;
            }
        }

        /// <summary>
        /// Device level node map access library
        /// </summary>
        ///<remarks>Accessing NodeMaps on device level</remarks>
        public static class INodeMapHandle2
        {
            /// <summary>
            /// Takes Image.OBJ rather than Image.IMG, so a DEVOBJ from LoadDeviceObject can be
            /// passed directly. Every method here uses the same device handle.
            /// </summary>
            public static bool CanNodeMapHandle2(Image.OBJ device)
            {
                return
                    DriverLib.CanNodeMapHandle2((IntPtr)device);
            }

            public static int GetNum(Image.OBJ device, out int count)
            {
                IntPtr out_count;
                int status = DriverLib.NMH2GetNum((IntPtr)device, out out_count);
                // IntPtr.ToInt32 throws OverflowException in a 64-bit process if the count does
                // not fit in an int.
                count = out_count.ToInt32();
                return status;
            }

            public static int GetId(Image.OBJ device, int index, out string id)
            {
                IntPtr count;

                // The first call passes no buffer and only reports the needed size in count for
                // the node map at position index.
                int status = DriverLib.NMH2GetID((IntPtr)device, new IntPtr(index), IntPtr.Zero, out count);
                // A negative status, or a count below 2, ends the method with a null id and the
                // first status. For example, a count of 0 or 1 returns null.
                if (status < 0 || count.ToInt32() < 2)
                {
                    id = null;
                    return status;
                }

                // The capacity is exactly count, with no extra character added, unlike
                // DCStrCommand and RPGetInfoAsString.
                StringBuilder sbId = new StringBuilder(count.ToInt32());

                // The second call fills the builder, and its status is the one returned.
                status = DriverLib.NMH2GetID((IntPtr)device, new IntPtr(index), sbId, ref count);
                id = sbId.ToString();
                return status;
            }

            public static int GetDescription(Image.OBJ device, string id, out string description)
            {
                IntPtr count;

                // Same two-call pattern as GetId, but the node map is selected by its string id
                // rather than by index.
                int status = DriverLib.NMH2GetDescription((IntPtr)device, id, IntPtr.Zero, out count);
                if (status < 0 || count.ToInt32() < 2)
                {
                    description = null;
                    return status;
                }

                // As in GetId, the capacity equals the reported count.
                StringBuilder sbDesc = new StringBuilder(count.ToInt32());

                status = DriverLib.NMH2GetDescription((IntPtr)device, id, sbDesc, ref count);
                description = sbDesc.ToString();
                return status;
            }

            public static int GetNodeMap(Image.OBJ device, string id, out GenApi.NODEMAP nodeMap)
            {
                IntPtr nm;
                // The node map is looked up by the id string, for example one obtained from GetId.
                int status = DriverLib.NMH2GetNodeMap((IntPtr)device, id, out nm);
                // Uses the NODEMAP constructor rather than the explicit conversion used in
                // INodeMapHandle, and wraps the pointer whatever the status.
                nodeMap = new GenApi.NODEMAP(nm);
                return status;
            }

            public static int GetNodeMap(Image.OBJ device, string id, out Cvb.SharedNodeMap nodeMap)
            {
                IntPtr nm;
                int status = DriverLib.NMH2GetNodeMap((IntPtr)device, id, out nm);
                // This overload differs only in wrapping the pointer in a SharedNodeMap
                // constructed with false.
                nodeMap = new Cvb.SharedNodeMap(nm, false);
                return status;
            }
        }

        /// <summary>
        /// Raw register and memory access plus info queries. Registers move as 32-bit values
        /// reinterpreted between uint and int, and memory moves through caller-owned buffers.
        /// </summary>
        public class IRegPort
        {
            /// <summary>
            /// Identifies an image as able to support IRegPort commands.
            /// </summary>
            /// <param name="img">Handle to the image or device to test.</param>
            /// <returns>TRUE - The handle represents an image with IRegPort support. FALSE - The handle is not an image with IRegPort support.</returns>
            [Obsolete("Use CanRegPort instead", false)]
            public static bool CanPort(Image.IMG img)
            {
                // Forwards to the same native check as CanRegPort, so the two always give the same
                // answer.
                return DriverLib.CanRegPort((IntPtr)img);
            }

            /// <summary>
            /// Identifies an image as able to support IRegPort commands.
            /// </summary>
            /// <param name="img">Handle to the image or device to test.</param>
            /// <returns>TRUE - The handle represents an image with IRegPort support. FALSE - The handle is not an image with IRegPort support.</returns>
            public static bool CanRegPort(Image.IMG img)
            {
                return DriverLib.CanRegPort((IntPtr)img);
            }

            /// <summary>
            /// Reads a value from a given register.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="Address">Address of the register to read from.</param>
            /// <param name="Value">Out parameter that returns the value from the register.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPReadReg(
                Image.IMG img,
                long Address,
                out int Value)
            {
                uint outValue = 0;
                // outValue starts at 0 and is filled by the native out argument.
                int status = DriverLib.RPReadReg((IntPtr)img, Address, out outValue);
                // This cast reinterprets the uint without range checking. For example, 0xFFFFFFFF
                // comes back as -1, and the same bits are written again by RPWriteReg(-1).
                Value = (int)outValue;
                return status;
            }

            /// <summary>
            /// Writes a value to a given register.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="Address">Address of the register to write to.</param>
            /// <param name="Value">Value to write to the register.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPWriteReg(
                Image.IMG img,
                long Address,
                int Value)
            {
                // Value is reinterpreted as uint, so -1 writes 0xFFFFFFFF.
                return
                    DriverLib.RPWriteReg((IntPtr)img, Address, (uint)Value);
            }

            /// <summary>
            /// Reads values from a given memory area.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="Address">Address of the first register to read from.</param>
            /// <param name="TargetBuffer">Pointer to a buffer that receives the read values.</param>
            /// <param name="BufferSize">Size of the buffer pointed to by the TargetBuffer parameter.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPReadMem(
                Image.IMG img,
                long Address,
                IntPtr TargetBuffer,
                long BufferSize)
            {
                // BufferSize is converted with new IntPtr(long), which throws OverflowException in
                // a 32-bit process for sizes beyond the 32-bit range. The buffer itself is owned
                // and sized by the caller.
                return
                    DriverLib.RPReadMem((IntPtr)img, Address, TargetBuffer,
                                        new IntPtr(BufferSize));
            }

            /// <summary>
            /// Writes values to a given memory area.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="Address">Address of the first register to be written to.</param>
            /// <param name="SourceBuffer">Pointer to the buffer containing values to write.</param>
            /// <param name="BufferSize">Size of the buffer pointed to by the SourceBuffer parameter.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPWriteMem(
                Image.IMG img,
                long Address,
                IntPtr SourceBuffer,
                long BufferSize)
            {
                // Uses the same long-to-IntPtr conversion and the same caller-owned buffer rule as
                // RPReadMem.
                return
                    DriverLib.RPWriteMem((IntPtr)img, Address, SourceBuffer,
                                         new IntPtr(BufferSize));
            }

            /// <summary>
            /// Returns information in format double.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="InfoCommand">Infocommand, see IRegPortinfocmd (C_*).</param>
            /// <param name="Info">Out parameter returns the information.</param>
            /// <returns>Function returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPGetInfoAsFloat(
                Image.IMG img,
                Int32 InfoCommand,
                out double Info)
            {
                // Forwards InfoCommand unchanged; the result is a double.
                return
                    DriverLib.RPGetInfoAsFloat((IntPtr)img, InfoCommand,
                                               out Info);
            }

            /// <summary>
            /// Returns information in format Int64.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="InfoCommand">Infocommand, see IRegPortinfocmd (C_*).</param>
            /// <param name="Info">Out parameter returns the information.</param>
            /// <returns>Function returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPGetInfoAsInteger(
                Image.IMG img,
                Int32 InfoCommand,
                out Int64 Info)
            {
                // Same as RPGetInfoAsFloat, but the result comes back as a 64-bit integer.
                return
                    DriverLib.RPGetInfoAsInteger((IntPtr)img, InfoCommand,
                                                 out Info);
            }

            /// <summary>
            /// Returns information in format string.
            /// </summary>
            /// <param name="img">Handle to an image for which CanRegPort() returns true.</param>
            /// <param name="InfoCommand">Infocommand, see IRegPortinfocmd (C_*).</param>
            /// <param name="Info">Out parameter returns the information.</param>
            /// <returns>Returns a status indicating the function result C_OK or a negative error code.</returns>
            public static int RPGetInfoAsString(
                Image.IMG img,
                Int32 InfoCommand,
                out string Info)
            {
                // Receives the size from the first call, which passes IntPtr.Zero in place of a
                // buffer.
                IntPtr out_Size;

                // First, we ask for the size...
                int status = DriverLib.RPGetInfoAsString((IntPtr)img, InfoCommand,
                                                         IntPtr.Zero, out out_Size);

                // A size below 1 returns null with the first status, so an empty answer is null
                // rather than an empty string.
                if (out_Size.ToInt32() < 1)
                {
                    Info = null;
                    return status;
                }

                // The builder is allocated one character larger than reported. For example, a
                // reported size of 8 gives a capacity of 9.
                StringBuilder sbInfo = new StringBuilder(out_Size.ToInt32() + 1);

                // Finaly, we get the string...
                status = DriverLib.RPGetInfoAsString((IntPtr)img, InfoCommand,
                                                     sbInfo, ref out_Size);

                // The status returned is the second call's; the first call's status has already
                // been replaced.
                Info = sbInfo.ToString();
                return status;
            }
        }

        /// <summary>
        /// Event notification. NORegister attaches a callback for one event id and returns a
        /// cookie, which NOUnregister and NOIsCookieValid take later. Supported events can be
        /// counted and described by index.
        /// </summary>
        public class INotify
        {
            /// <summary>
            /// The built-in event ids are 0 to 5, and CUSTOM sits apart at 0x10000. The enum is
            /// sent to native calls as an int.
            /// </summary>
            public enum CVNotifyEventID
            {
                REGISTRATION_INVALID = 0,
                ERROR = 0x00000001,
                DEVICE_DISCONNECTED = 0x00000002,
                DEVICE_RECONNECT = 0x00000003,
                GEOMETRY_CHANGE = 0x00000004,
                METADATA_CHANGE = 0x00000005,
                CUSTOM = 0x00010000
            }

            /// <summary>
            /// Describes how the callback's pBuffer should be read. VOID is -1, and the built-in
            /// kinds run from 0 to 4.
            /// </summary>
            public enum CVNotifyDataType
            {
                VOID = -1,
                INTEGER64 = 0,
                FLOAT64 = 1,
                STRING = 2,
                BINARY = 3,
                BOOL8 = 4,
                CUSTOM = 0x00010000
            }

            /// <summary>
            /// Status queries for NOGetStatus; the answer comes back as an Int64.
            /// </summary>
            public enum CVNotifyInfoCmd
            {
                COUNT_REGISTERED = 0x00000000,
                COUNT_FIRED = 0x00000001,
                IS_AVAILABLE = 0x00000002,
                CUSTOM = 0x00010000
            }

            /// <summary>
            /// Callback signature: the event id, a raw buffer with its size and data type, and the
            /// caller's pPrivate. It returns nothing.
            /// </summary>
            public delegate void NONOTIFYCALLBACK(
                CVNotifyEventID eventID,
                IntPtr pBuffer,
                int bufferSize,
                CVNotifyDataType bufferType,
                IntPtr pPrivate);

            public static bool CanNotify(Image.IMG image)
            {
                return DriverLib.CanNotify((IntPtr)image);
            }

            /// <summary>
            /// The cookie comes back through the out parameter. Keep it for NOUnregister and
            /// NOIsCookieValid, and keep the callback delegate alive too, because this class stores
            /// no reference to it.
            /// </summary>
            public static int NORegister(
                Image.IMG image,
                CVNotifyEventID eventID,
                NONOTIFYCALLBACK callback,
                IntPtr pPrivate,
                out IntPtr cookie)
            {
                // The image handle is read with ToIntPtr here, while the other INotify calls use
                // the direct IntPtr cast. Both must yield the same handle for register and
                // unregister to match.
                return
                    DriverLib.NORegister(image.ToIntPtr(), (int)eventID,
                                         callback, pPrivate, out cookie);
            }

            public static int NOUnregister(
                Image.IMG image,
                IntPtr cookie)
            {
                // The cookie obtained from NORegister identifies the registration to remove.
                return DriverLib.NOUnregister((IntPtr)image, cookie);
            }

            public static int NOGetNumSupported(Image.IMG image,
                                                out int numEvents)
            {
                IntPtr out_numEvents = IntPtr.Zero;

                int status =
                    DriverLib.NOGetNumSupported((IntPtr)image,
                                                out out_numEvents);

                // Converts the native pointer-sized count to int with an explicit cast.
                numEvents = (int)out_numEvents;
                return status;
            }

            public static int NOGetDescription(
                Image.IMG image,
                int index,
                out string name,
                out CVNotifyEventID eventID)
            {
                // Receives the name length from the first call.
                IntPtr count;
                int out_eventType = 0;

                int status =
                    DriverLib.NOGetDescription((IntPtr)image,
                                               new IntPtr(index), IntPtr.Zero,
                                               out count,
                                               out out_eventType);
                // eventID is set from the first call, so the caller receives an event id even when
                // no name is returned.
                eventID = (CVNotifyEventID)out_eventType;

                // The check uses ToInt64, so the full pointer-sized count is compared. Zero or a
                // negative count returns a null name and the first status.
                if (count.ToInt64() <= 0)
                {
                    name = null;
                    return status;
                }

                // Capacity is the count plus one. For example, a count of 15 gives 16.
                StringBuilder sbName =
                    new StringBuilder(count.ToInt32() + 1);

                status =
                    DriverLib.NOGetDescription((IntPtr)image, new IntPtr(index),
                                               sbName, ref count,
                                               out out_eventType);

                name = sbName.ToString();
                // eventID is overwritten with the second call's value, and the second call's
                // status is the one returned.
                eventID = (CVNotifyEventID)out_eventType;

                return status;
            }

            public static int NOGetStatus(Image.IMG image,
                                          CVNotifyEventID eventID,
                                          CVNotifyInfoCmd StatusCmd,
                                          out Int64 info)
            {
                // Both enums are sent as ints, and the answer comes back as an Int64 in info.
                return
                    DriverLib.NOGetStatus((IntPtr)image, (int)eventID,
                                          (int)StatusCmd, out info);
            }

            public static int NOIsCookieValid(Image.IMG Image,
                                              IntPtr cookie,
                                              out bool isValid)
            {
                // Reports through isValid whether the cookie still names a registration on this
                // image; isValid is meaningful only when the status shows success.
                return
                    DriverLib.NOIsCookieValid((IntPtr)Image, cookie, out isValid);
            }
        }

        /// <summary>
        /// Device discovery. Discover builds an AT list handle, and the other methods read the
        /// entry count, read string info per entry by index, or set parameters and features on an
        /// entry. The InfoCommand.AccessToken code returns a string, the same kind of value
        /// LoadDeviceObject takes.
        /// </summary>
        public static class DeviceDiscovery
        {
            /// <summary>
            /// IncludeEmpty is bit 0, and the ignore options are single bits from 0x100 up. The
            /// UpToLevel values share a small counted field in bits 1 to 3, so only one should be
            /// set: OR-ing two gives a different level, for example 2 | 4 = 6, which is
            /// UpToLevelTL. Each UpToLevel value is twice the matching Level value, so Vin (2)
            /// gives 4 and Stream (6) gives 12.
            /// </summary>
            [System.Flags]
            public enum Flags
            {
                FindAll = 0,
                IncludeEmpty = 1,
                UpToLevelSystem = 2,
                UpToLevelVin = 4,
                UpToLevelTL = 6,
                UpToLevelInterface = 8,
                UpToLevelDevice = 10,
                UpToLevelStream = 12,
                IgnoreVins = 0x100,
                IgnoreTLs = 0x200,
                IgnoreGevSD = 0x400,
                IgnoreGevFD = 0x800,
                IgnoreAccessStatus = 0x1000
            }

            /// <summary>
            /// The level codes run from 0 to 6, and Level.X * 2 equals the matching
            /// Flags.UpToLevel... value.
            /// </summary>
            public enum Level
            {
                Unknown = 0,
                System = 1,
                Vin = 2,
                TransportLayerSystem = 3,
                TransportLayerInterface = 4,
                TransportLayerDevice = 5,
                TransportLayerStream = 6
            }

            /// <summary>
            /// Codes are grouped by thousands following their prefixes: 1000s for general entry
            /// data, 2000s for interface, 3000s for device and 4000s for transport layer. They are
            /// sent as ints through GetATEntryInfo.
            /// </summary>
            public enum InfoCommand
            {
                AccessToken = 1000,
                Level = 1001,

                InterfaceSubNetList = 2000,
                InterfaceMac = 2001,
                InterfaceTLType = 2002,
                InterfaceDisplayName = 2003,
                InterfaceDriverType = 2004,
                InterfaceId = 2005,

                DeviceTransportLayerType = 3000,
                DeviceUsername = 3001,
                DeviceSerialNumber = 3002,
                DeviceMac = 3003,
                DeviceIP = 3004,
                DeviceSubnetMask = 3005,
                DeviceUsbVendorId = 3006,
                DeviceUsbProductId = 3007,
                DeviceVendor = 3008,
                DeviceModel = 3009,
                DeviceId = 3010,
                DeviceAccessStatus = 3011,

                TransportLayerId = 4000,
                TransportLayerPath = 4001,
                TransportLayerVendor = 4002,
            }

            /// <summary>
            /// The shorter overloads fill in defaults and call down the chain: an empty seed, a
            /// timeout of 0 and, finally, reserved 0L. Every ATLIST overload ends in the
            /// five-argument one.
            /// </summary>
            public static int Discover(Flags flags, out Driver.ATLIST list)
            {
                return
                    Discover(string.Empty, flags, 0, out list);
            }

            public static int Discover(string seed, Flags flags, out Driver.ATLIST list)
            {
                return
                    Discover(seed, flags, 0, out list);
            }

            public static int Discover(Flags flags, int timeoutMs, out Driver.ATLIST list)
            {
                return
                    Discover(string.Empty, flags, timeoutMs, out list);
            }

            public static int Discover(string seed, Flags flags, int timeoutMs, out Driver.ATLIST list)
            {
                return
                    Discover(seed, flags, 0L, timeoutMs, out list);
            }

            public static int Discover(string seed, Flags flags, long reserved, int timeoutMs, out Driver.ATLIST list)
            {
                IntPtr out_list;

                // The flags become an int, and the timeout is widened to IntPtr. The seed string
                // and reserved value are passed unchanged.
                int status = DriverLib.DODiscover(seed, (int)flags, reserved, out out_list, new IntPtr(timeoutMs));

                // The list is wrapped whatever the status, so test the status before reading
                // entries.
                list = new Driver.ATLIST(out_list);

                return status;
            }

            /// <summary>
            /// The SharedATList overloads mirror the ATLIST chain with the same defaults, ending in
            /// the five-argument overload below.
            /// </summary>
            public static int Discover(Flags flags, out SharedATList list)
            {
                return
                    Discover(string.Empty, flags, 0, out list);
            }

            public static int Discover(string seed, Flags flags, out SharedATList list)
            {
                return
                    Discover(seed, flags, 0, out list);
            }

            public static int Discover(Flags flags, int timeoutMs, out SharedATList list)
            {
                return
                    Discover(string.Empty, flags, timeoutMs, out list);
            }

            public static int Discover(string seed, Flags flags, int timeoutMs, out SharedATList list)
            {
                return
                    Discover(seed, flags, 0L, timeoutMs, out list);
            }

            public static int Discover(string seed, Flags flags, long reserved, int timeoutMs, out SharedATList list)
            {
                IntPtr out_list;

                int status = DriverLib.DODiscover(seed, (int)flags, reserved, out out_list, new IntPtr(timeoutMs));

                // This overload makes the same native call as the ATLIST one, but wraps the
                // pointer in a SharedATList constructed with false.
                list = new SharedATList(out_list, false);

                return status;
            }

            public static int GetNumATEntries(Driver.ATLIST list, out int numEntries)
            {
                IntPtr out_numEntries;

                int status = DriverLib.DOGetNumEntries(list.ToIntPtr(), out out_numEntries);

                // The pointer-sized count is converted with ToInt32, which throws
                // OverflowException in a 64-bit process if the count does not fit.
                numEntries = out_numEntries.ToInt32();
                return status;
            }

            public static int GetATEntryInfo(Driver.ATLIST list, int index, InfoCommand info, out string value)
            {
                IntPtr count;

                // The first call reports in count the buffer size needed for the requested info on
                // entry index.
                int status = DriverLib.DOEntryGetInfo(list.ToIntPtr(), new IntPtr(index), (int)info, IntPtr.Zero, out count);

                // Only a negative status stops the method here, with a null value. Unlike GetId, a
                // small count is not tested.
                if (status < 0)
                {
                    value = null;
                    return status;
                }

                // The capacity equals the reported count, with no extra character.
                StringBuilder sbValue = new StringBuilder(count.ToInt32());

                status = DriverLib.DOEntryGetInfo((IntPtr)list, new IntPtr(index), (int)info, sbValue, ref count);

                // The value and the second call's status are returned.
                value = sbValue.ToString();
                return status;
            }

            public static int SetATParameter(Driver.ATLIST list, int index, string name, string value)
            {
                // name and value are forwarded as strings for the entry at index; the wrapper
                // checks neither.
                return
                    DriverLib.DOSetParameter(list.ToIntPtr(), new IntPtr(index), name, value);
            }

            public static int SetATFeature(Driver.ATLIST list, int index, string nodeMapId, string name, string value)
            {
                // nodeMapId selects which node map of the entry receives the feature name and
                // value, all passed as given.
                return
                    DriverLib.DOSetFeature(list.ToIntPtr(), new IntPtr(index), nodeMapId, name, value);
            }
        }

        /// <summary>
        /// Integer timeout codes. CVC_TIMEOUT_INFINITE (-1) reaches uint timeout parameters such as
        /// IGrabber.SetTimeout as 4294967295, and CVC_TIMEOUT_STATUS (-2) as 4294967294.
        /// </summary>
        public enum TTimeoutStatus
        {
            CVC_TIMEOUT_DEFAULT = 0,
            CVC_TIMEOUT_INFINITE = -1,
            CVC_TIMEOUT_STATUS = -2
        }
    }
}
