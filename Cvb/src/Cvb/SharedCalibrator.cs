/*
 * Wraps a calibrator handle in a SharedObj: every constructor funnels into the base (handle,
 * share) constructor, and an implicit conversion turns the wrapper back into a CALIBRATOR.
 */
using System;

namespace Cvb
{
    public class SharedCalibrator : SharedObj
    {
        
        
        public SharedCalibrator(System.IntPtr handle, bool share)	: 
                base(handle, share)
        {
        }
        /// <summary>
        /// Without a flag, share defaults to true.
        /// </summary>
        public SharedCalibrator(System.IntPtr handle) : 
                this(handle, true)
        {
        }
        public SharedCalibrator(System.Int64 handle)
            : this(new System.IntPtr(handle))
        {
        }
        public SharedCalibrator(Core3D.CALIBRATOR handle, bool share) : 
                this(handle.ToIntPtr(), share)
        {
        }
        
        public SharedCalibrator(Core3D.CALIBRATOR handle) : 
                this(handle, true)
        {
        }
        
        /// <summary>
        /// Creates an empty wrapper with a zero handle and share false.
        /// </summary>
        public SharedCalibrator() : 
                this(System.IntPtr.Zero, false)
        {
        }
        
        public static implicit operator Core3D.CALIBRATOR(SharedCalibrator obj)
        {
            // A null wrapper converts to a zero handle instead of throwing.
            return (Core3D.CALIBRATOR) (obj != null ? obj.Handle : System.IntPtr.Zero);
        }
    }
}
