using System;

namespace Evtetix.Cvb
{
    /// <summary>
    ///  VPA entry object. Simple data structure consisting of 2 C-style char* strings.
    /// </summary>
    internal struct VPAEntry
    {
        /// <summary>
        /// Both fields are raw pointers; nothing in this struct frees the memory they point to.
        /// </summary>
        IntPtr xEntry_;
        IntPtr yEntry_;

        public IntPtr XEntry { get { return xEntry_; } set { xEntry_ = value; } }
        public IntPtr YEntry { get { return yEntry_; } set { yEntry_ = value; } }

        public VPAEntry(IntPtr xEntry, IntPtr yEntry)
        {
            this.xEntry_ = xEntry;
            this.yEntry_ = yEntry;
        }

        public override string ToString()
        {
            // Prints the two pointer values, not the text they point to.
            return "[" + XEntry.ToString() + ";" + YEntry.ToString() + "]";
        }
    }
}
