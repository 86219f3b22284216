/*
 * Exposes an image whose planes are linked to planes of other images, and keeps it in step with
 * those parent images. The constructor subscribes to each distinct parent. When a parent starts
 * disposing, the mapped image disposes itself. When a parent's pixels change, the change is
 * re-announced on the mapped image. A change raised on the mapped image itself is pushed to every
 * parent, and a counter keeps a change that came from a parent from being sent back to the
 * parents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    public sealed class PlaneLinkCollection : IEnumerable<ImagePlane>
    {
        public int Count { get { return _links.Length; } }
        /// <summary>
        /// Turns the array's IndexOutOfRangeException into ArgumentOutOfRangeException, so a
        /// negative index, or one at or past Count, surfaces as an argument error.
        /// </summary>
        public ImagePlane this[int index]
        {
            get
            {
                try
                {
                    return _links[index];
                }
                catch (IndexOutOfRangeException ex)
                {
                    throw new ArgumentOutOfRangeException(ex.Message, ex);
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private readonly ImagePlane[] _links;

        internal PlaneLinkCollection(ImagePlane[] links)
        {
            _links = links;
        }

        public IEnumerator<ImagePlane> GetEnumerator()
        {
            int currentEnumIndex = 0;
            while (currentEnumIndex < Count)
            {
                yield return _links[currentEnumIndex];
                currentEnumIndex = currentEnumIndex + 1;
            }
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _links.GetEnumerator();
        }
    }

    public sealed class MappedImage : Image
    {
        public PlaneLinkCollection LinkedPlanes { get; private set; }
        /// <summary>
        /// The links array is stored as given, not copied.
        /// </summary>
        internal MappedImage(IntPtr handle, ShareObject doShare, ImagePlane[] links) : base(handle, doShare, UseMemoryPressure.No)
        {
            LinkedPlanes = new PlaneLinkCollection(links);

            // Subscribes once per distinct parent, so three planes taken from one RGB image give a
            // single pair of handlers.
            foreach (Image linkedImage in GetLinkedImages(LinkedPlanes))
            {
                linkedImage.ObjectDisposing += LinkedImage_ObjectDisposing;
                linkedImage.PixelContentChanged += LinkedImage_ImageDataUpdated;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handlers are removed only on explicit disposal. On finalization the parents'
            // event lists are left untouched.
            base.Dispose(disposing);

            if (disposing)
            {
                foreach (Image linkedImage in GetLinkedImages(LinkedPlanes))
                {
                    linkedImage.PixelContentChanged -= LinkedImage_ImageDataUpdated;
                    linkedImage.ObjectDisposing -= LinkedImage_ObjectDisposing;
                }
            }
        }

        /// <summary>
        /// The IsDisposed check makes any later parent disposals do nothing once this image is
        /// gone.
        /// </summary>
        private void LinkedImage_ObjectDisposing(INativeHandle sender)
        {
            if (!IsDisposed)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Counts the parent change notifications currently being forwarded. A non-zero value means
        /// the change came from a parent.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _linkedDataUpdateCount;

        private void LinkedImage_ImageDataUpdated(object sender, RectEventArgs e)
        {
            // Raising the count around the call tells OnPixelContentChanged not to push this
            // change back to the parents. The finally block restores the count even if a handler
            // throws.
            Interlocked.Increment(ref _linkedDataUpdateCount);
            try
            {
                OnPixelContentChanged(e.Area);
            }
            finally
            {
                Interlocked.Decrement(ref _linkedDataUpdateCount);
            }
        }

        protected override void OnPixelContentChanged(Rect rect)
        {
            base.OnPixelContentChanged(rect);
            // Interlocked.Add with zero is an atomic read. A direct change (count 0) is forwarded
            // to each parent. A change arriving from a parent (count 1 or more) is not sent back,
            // which would otherwise bounce between the images.
            if (Interlocked.Add(ref _linkedDataUpdateCount, 0) == 0)
            {
                foreach (Image image in GetLinkedImages(LinkedPlanes))
                {
                    image?.RaisePixelContentChanged();
                }
            }
        }

        private IEnumerable<Image> GetLinkedImages(PlaneLinkCollection linkedPlanes)
        {
            return linkedPlanes
                .Select(plane => plane.Parent)
                .Distinct(ReferenceEqualityComparer.Default);
        }

        /// <summary>
        /// Compares by object identity and the identity hash code, ignoring any Equals override on
        /// Image.
        /// </summary>
        private sealed class ReferenceEqualityComparer : IEqualityComparer<Image>, IEqualityComparer
        {
            public bool Equals(Image x, Image y)
            {
                return ReferenceEquals(x, y);
            }

            public new bool Equals(object x, object y)
            {
                return object.ReferenceEquals(x, y);
            }

            public int GetHashCode(Image obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }

            public static readonly ReferenceEqualityComparer Default = new ReferenceEqualityComparer();
        }

        /// <summary>
        /// The clone shares the native handle, gets its own copy of the link array and subscribes
        /// to the same parents again.
        /// </summary>
        public override Image Clone()
        {
            return new MappedImage(Handle, ShareObject.Yes, LinkedPlanes.ToArray());
        }
    }
}
