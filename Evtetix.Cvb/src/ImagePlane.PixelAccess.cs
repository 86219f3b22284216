using System;
using System.Linq;

namespace Evtetix.Cvb
{
    public readonly partial struct ImagePlane
    {
        /// <summary>
        /// Read pixel value
        /// </summary>
        /// <param name="x">X position</param>
        /// <param name="y">Y position</param>
        public unsafe double GetPixel(int x, int y)
        {
            if (_parent.IsDisposed)
                throw new ObjectDisposedException(_parent.GetType().Name);
            // The pixel is found through the VPAT, so any memory layout works; the value is read
            // as the plane's data type.
            var vpat = Vpat;
            var p = (byte*)vpat.BasePtr + (long)vpat.XEntry[x] + (long)vpat.YEntry[y];
            var dataType = DataType;
            if (dataType.IsFloat)
                return dataType.BitsPerPixel == 64 ? *(double*)p : *(float*)p;
            var signed = dataType.IsSignedInteger;
            switch (dataType.BytesPerPixel)
            {
                case 1: return signed ? *(sbyte*)p : *p;
                case 2: return signed ? *(short*)p : *(ushort*)p;
                case 4: return signed ? *(int*)p : *(uint*)p;
                default: return signed ? *(long*)p : *(ulong*)p;
            }
        }

        private readonly partial struct PixelPointerEnum
        {
            private sealed partial class LinearEnumerator
            {
                /// <summary>
                /// Walks the lines top to bottom and the pixels of each line left to right.
                /// </summary>
                public unsafe LinearEnumerator(LinearAccessData access, Size2D size)
                {
                    xInc_ = access.XInc.ToInt64();
                    yInc_ = access.YInc.ToInt64();
                    lineOffset_ = xInc_ * size.Width;
                    pBase_ = (byte*)access.BasePtr;
                    pLineEnd_ = pBase_ + yInc_ * size.Height;
                    Reset();
                }

                public unsafe bool MoveNext()
                {
                    if (pLine_ == pLineEnd_)
                        return false;
                    pPix_ += xInc_;
                    // At the end of a line the next line starts; after the last line the
                    // enumerator stays at the end.
                    while (pPix_ == pPixEnd_)
                    {
                        pLine_ += yInc_;
                        if (pLine_ == pLineEnd_)
                            return false;
                        pPix_ = pLine_;
                        pPixEnd_ = pLine_ + lineOffset_;
                    }
                    return true;
                }

                public unsafe void Reset()
                {
                    pLine_ = pBase_;
                    pPix_ = pBase_ - xInc_;
                    pPixEnd_ = pBase_ + lineOffset_;
                }
            }

            private sealed partial class VpatEnumerator
            {
                /// <summary>
                /// The offset tables are copied once, so later changes of the VPAT are not seen.
                /// </summary>
                public unsafe VpatEnumerator(Vpat vpat, Size2D size)
                {
                    pBase_ = (byte*)vpat.BasePtr;
                    xOffsets_ = vpat.XEntry.Take(size.Width).ToArray();
                    yOffsets_ = vpat.YEntry.Take(size.Height).ToArray();
                    Reset();
                }

                public unsafe IntPtr Current => (IntPtr)(pLine_ + (long)xOffsets_[location_.X]);

                public unsafe bool MoveNext()
                {
                    if (xOffsets_.Length == 0)
                        return false;
                    var x = location_.X + 1;
                    var y = location_.Y;
                    if (x >= xOffsets_.Length)
                    {
                        x = 0;
                        ++y;
                        if (y >= yOffsets_.Length)
                            return false;
                    }
                    pLine_ = pBase_ + (long)yOffsets_[y];
                    location_ = new Point2D(x, y);
                    return true;
                }

                public void Reset()
                {
                    // Placed after the last pixel of line -1, so the first MoveNext goes to (0, 0).
                    location_ = new Point2D(xOffsets_.Length - 1, -1);
                }
            }
        }
    }
}
