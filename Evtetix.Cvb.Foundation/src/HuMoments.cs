/*
 * Holds seven double values that are set once through an internal constructor, so only code in
 * this assembly can fill them; other code reads them, or gets all zeros from the default struct
 * value.
 */
namespace Evtetix.Cvb.Foundation
{
    public struct HuMoments
    {
        internal HuMoments(double m1, double m2, double m3, double m4, double m5, double m6, double m7)
        {
            M1 = m1;
            M2 = m2;
            M3 = m3;
            M4 = m4;
            M5 = m5;
            M6 = m6;
            M7 = m7;
        }

        public double M1 { get; private set; }
        public double M2 { get; private set; }
        public double M3 { get; private set; }
        public double M4 { get; private set; }
        public double M5 { get; private set; }
        public double M6 { get; private set; }
        public double M7 { get; private set; }
    }
}
