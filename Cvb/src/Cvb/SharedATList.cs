/*
 * Wraps a Driver.ATLIST handle in a SharedObj: every constructor funnels its handle form into the
 * base (handle, share) constructor, and the implicit operator returns the stored Handle as
 * Driver.ATLIST.
 */
namespace Cvb
{
  public class SharedATList : SharedObj
  {
    public SharedATList(nint handle, bool share) : base(handle, share) { }
    /// <summary>
    /// Overloads without a share argument pass true.
    /// </summary>
    public SharedATList(nint handle) : this(handle, true) { }
    public SharedATList(long handle) : this(new System.IntPtr(handle)) { }
    public SharedATList(int handle) : this(new System.IntPtr(handle)) { }
    public SharedATList(Driver.ATLIST handle, bool share) : this(handle.ToIntPtr(), share) { }
    public SharedATList(Driver.ATLIST handle) : this(handle, true) { }
    /// <summary>
    /// An empty wrapper holds a zero handle with share set to false.
    /// </summary>
    public SharedATList() : this(System.IntPtr.Zero, false) { }

    public static implicit operator Driver.ATLIST(SharedATList obj)
    {
      // A null wrapper converts to a zero handle instead of throwing.
      return (Driver.ATLIST)(obj != null ? obj.Handle : System.IntPtr.Zero);
    }
  }
}
