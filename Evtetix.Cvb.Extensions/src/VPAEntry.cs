/*
 * Value type pairing two native pointers named X entry and Y entry, each readable and writable
 * through a property over a private field. ToString shows them as [x;y] using IntPtr's own
 * formatting.
 */
using System;

namespace Evtetix.Cvb
{
    internal struct VPAEntry
    {
        public IntPtr XEntry
        {
            get { return xEntry_; }
            set { xEntry_ = value; }
        }
        private IntPtr xEntry_;

        public IntPtr YEntry
        {
            get { return yEntry_; }
            set { yEntry_ = value; }
        }
        private IntPtr yEntry_;

        public VPAEntry(IntPtr xEntry, IntPtr yEntry)
        {
            xEntry_ = xEntry;
            yEntry_ = yEntry;
        }

        public override string ToString()
        {
            return "[" + XEntry.ToString() + ";" + YEntry.ToString() + "]";
        }
    }
}
