using System;
using System.Linq;
using Evtetix.Cvb.Collections.Generic;

namespace Evtetix.Cvb
{
    /// <summary>
    /// The planes of an <see cref="Image"/>. Planes are read from the image on each access.
    /// </summary>
    public sealed class ImagePlaneCollection : InfoCollection<Image, ImagePlane>
    {
        internal ImagePlaneCollection(Image parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Gets the plane with the given index.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a plane of the image.</exception>
        public ImagePlane this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return GetInfo(index);
            }
        }

        /// <summary>
        /// Gets whether all planes have the same data type.
        /// </summary>
        public bool DataTypesIdentical
        {
            get
            {
                var first = this[0].DataType;
                return this.All(p => p.DataType == first);
            }
        }

        protected override int GetCount()
        {
            return ImgLib.ImageDimension(Parent.Handle);
        }

        protected override ImagePlane GetInfo(int index)
        {
            return new ImagePlane(Parent, index);
        }
    }
}
