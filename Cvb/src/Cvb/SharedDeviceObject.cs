/*
 * Wraps a Driver.DEVOBJ handle in a SharedObj: each constructor chains to the base (handle, share)
 * constructor, and the implicit operator gives the stored Handle back as Driver.DEVOBJ.
 */
namespace Cvb
{
  public class SharedDeviceObject : SharedObj
  {
    public SharedDeviceObject(nint handle, bool share) : base(handle, share) { }
    /// <summary>
    /// The long, int and DEVOBJ overloads without a share flag pass true through here.
    /// </summary>
    public SharedDeviceObject(nint handle) : this(handle, true) { }
    public SharedDeviceObject(long handle) : this(new System.IntPtr(handle)) { }
    public SharedDeviceObject(int handle) : this(new System.IntPtr(handle)) { }
    public SharedDeviceObject(Driver.DEVOBJ handle, bool share) : this(handle.ToIntPtr(), share) { }
    public SharedDeviceObject(Driver.DEVOBJ handle) : this(handle, true) { }
    public SharedDeviceObject() : this(System.IntPtr.Zero, false) { }

    public static implicit operator Driver.DEVOBJ(SharedDeviceObject obj)
    {
      // A null wrapper yields a zero handle.
      return (Driver.DEVOBJ)(obj != null ? obj.Handle : System.IntPtr.Zero);
    }
  }
}
