using System;
using Evtetix.Cvb;

namespace Cvb
{
	/// <summary>
	/// A reference counted shared object.
	/// </summary>
	public class SharedObj : IDisposable
	{
    protected IntPtr handle_;

    /// <summary>
    /// Construct a shared object from a handle.
    /// </summary>
    /// <param name="handle">The object handle.</param>
    /// <param name="share">Increment the reference count.</param>
    public SharedObj(IntPtr handle, bool share)
		{
      handle_ = handle;
      if (share) ShareObject();
    }

    /// <summary>
    /// Increment the objects reference count.
    /// </summary>
    protected virtual void ShareObject() { if (handle_ != IntPtr.Zero) ImgLib.ShareObject(handle_); }

    /// <summary>
    /// Decrement the objects reference count.
    /// </summary>
    protected virtual void ReleaseObject() { if (handle_ != IntPtr.Zero) ImgLib.ReleaseObject(ref handle_); }

    /// <summary>
    /// Construct a shared object from a handle and increment the object's reference count.
    /// </summary>
    /// <param name="handle">The object handle.</param>
    public SharedObj(IntPtr handle) : this(handle, true) { }

    /// <summary>
    /// Constructs a shared object without a handle.
    /// </summary>
    public SharedObj() : this(IntPtr.Zero, false) { }

    /// <summary>
    /// The finalizer still releases the library reference if Dispose was never called.
    /// </summary>
    ~SharedObj() { Dispose(false); }
    /// <summary>
    /// A wrapper built without a handle also reports Disposed as true.
    /// </summary>
    public bool Disposed { get { return handle_ == IntPtr.Zero; } }
    public void Dispose()
    {
      Dispose(true);
      // We call GC.SuppressFinalize because although all cleanup
      // has been performed by this method, leaving the finalizer
      // method would mean that this object would be finalized a
      // second time.
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The Disposed check makes repeated calls, including a later finalizer run, do nothing.
    /// Zeroing handle_ afterwards ensures the release happens at most once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!Disposed)
      {
        ReleaseObject();
        handle_ = IntPtr.Zero;
      }
    }
    /// <summary>
    /// IntPtr.ToInt32 throws OverflowException on 64-bit processes when the handle exceeds the int
    /// range.
    /// </summary>
    public static implicit operator int(SharedObj obj) { return obj != null ? obj.Handle.ToInt32() : 0; }
    public static implicit operator long(SharedObj obj) { return obj != null ? obj.Handle.ToInt64() : 0; }
    public static implicit operator IntPtr(SharedObj obj) { return obj != null ? obj.Handle : IntPtr.Zero; }
    public static implicit operator Image.OBJ(SharedObj obj) { return (Image.OBJ)(obj != null ? obj.Handle : IntPtr.Zero); }

		/// <summary>
		/// Gets or sets the handle.
		/// </summary>
		/// <remarks>
		/// The object's reference counter is adjusted when you use the Handle property to assign a different image handle.
		/// </remarks>
		public IntPtr Handle
		{
			get	{ return handle_; }
			// Equal handles return early, because releasing first could drop the last reference
			// before the same handle is shared again. Otherwise the old handle is released, then
			// the new one is shared, so the caller keeps its own reference.
			set	{ if (handle_ == value) return; ReleaseObject(); handle_ = value; ShareObject(); }
		}

    public override string ToString() { return Handle.ToString(); }
    public override bool Equals(object obj)
    {
      SharedObj o = obj as SharedObj;
      return (object)o != null && this.handle_ == o.handle_;
    }

    public override int GetHashCode()
    {
      // The modulo keeps the value within int range on 64-bit handles, e.g. 2147483648 %
      // 2147483647 = 1. Equal handles always hash equally, matching Equals.
      return (int)(handle_.ToInt64() % int.MaxValue);
    }

    public static bool operator !=(SharedObj lhs, SharedObj rhs)
    {
      // Casting to object avoids calling this operator recursively. Two nulls compare equal, and
      // null never equals a non-null object.
      return (object)lhs != null ? (object)rhs == null || lhs.handle_ != rhs.handle_ : (object)rhs != null;
    }

    public static bool operator ==(SharedObj lhs, SharedObj rhs)
    {
      return !(lhs != rhs);
    }
  }

  //************************************************************************************************
  /// <summary>
  /// A reference counted image object.
  /// </summary>
	public class SharedImg : SharedObj
	{
    /// <summary>
    /// Constructs a shared image from a handle.
    /// </summary>
    /// <param name="handle">The image handle.</param>
    /// <param name="share">Increment the image's reference count.</param>
    public SharedImg(IntPtr handle, bool share) : base(handle, share) { }

    /// <summary>
    /// Constructs an image object from a handle and increments the reference count.
    /// </summary>
    /// <param name="handle">The image handle.</param>
    public SharedImg(IntPtr	handle) : this(handle, true) { }

    /// <summary>
    /// Constructs a shared image without a handle.
    /// </summary>
    public SharedImg() : this(IntPtr.Zero, false) { }
    /// <summary>
    /// These overloads always increment the reference count.
    /// </summary>
    public SharedImg(long handle) : this(new IntPtr(handle)) { }
    public SharedImg(int handle) : this(new IntPtr(handle)) { }
    public SharedImg(Image.IMG handle, bool share) : this(handle.ToIntPtr(), share) { }
    public SharedImg(Image.IMG handle) : this(handle, true) { }
    public static implicit operator Image.IMG(SharedImg obj) { return (Image.IMG)(obj != null ? obj.Handle : IntPtr.Zero); }
	} // SharedIMG

  //************************************************************************************************
  /// <summary>
  /// A reference counted pixel list object.
  /// </summary>
	public class SharedPixelList : SharedObj
	{
    /// <summary>
    /// Constructs a shared pixel list from a handle.
    /// </summary>
    /// <param name="handle">The pixel list handle.</param>
    /// <param name="share">Increment the pixel list's reference count.</param>
    public SharedPixelList(IntPtr		handle, bool share)	: base(handle, share) { }
    /// <summary>
    /// Constructs a shared pixel list and increments the reference count.
    /// </summary>
    /// <param name="handle">The pixel list handle.</param>
    public SharedPixelList(IntPtr		handle)	: this(handle, true) {}

    /// <summary>
    /// Constructs a shared pixel list without a handle.
    /// </summary>
    public SharedPixelList() : this(IntPtr.Zero, false) { }
    public SharedPixelList(Image.PIXELLIST handle, bool share) : this(handle.ToIntPtr(), share) { }
    public SharedPixelList(Image.PIXELLIST handle) : this(handle, true) { }
    public static implicit operator Image.PIXELLIST(SharedPixelList obj) { return (Image.PIXELLIST)(obj != null ? obj.Handle : IntPtr.Zero); }
  }
}
