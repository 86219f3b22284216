using System.Runtime.InteropServices;

namespace Evtetix.Cvb
{
    /// <summary>
    /// Describes an extension in two dimensional Euclidean space with double precision.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Size2Dd
    {
        /// <summary>
        /// Defines the size with given width and height.
        /// </summary>
        public Size2Dd(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Gets or sets the width value.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height value.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Example: width 6.5 and height 4 give "[6.5; 4]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}; {1}]", Width, Height);
        }
    }
}
