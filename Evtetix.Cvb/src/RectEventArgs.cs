using System;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Event data carrying the rectangle that changed.
    /// </summary>
    public class RectEventArgs : EventArgs
    {
        public RectEventArgs(Rect area)
        {
            Area = area;
        }

        /// <summary>
        /// The changed rectangle.
        /// </summary>
        public Rect Area { get; }
    }
}
