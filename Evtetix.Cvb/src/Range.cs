using System;

namespace Evtetix.Cvb {
    /// <summary>
    /// Used in methods, which requires a range
    /// </summary>
    internal struct Range {
        double _min;
        double _max;

        public Range(double min, double max) {
            // NOTE: parameters are assigned directly to the backing fields, to avoid range checks in the setters against unset values.
            if (min > max) {
                // min == max is allowed, which gives a single-value range.
                throw new ArgumentOutOfRangeException("min", "min can't be > max");
            }
            _min = min;
            _max = max;
        }

        public double Min {
            get { return _min; }
            set {
                // Min is checked against the current Max. To move [0,1] to [5,6], set Max first.
                if (value > Max) {
                    throw new ArgumentOutOfRangeException("Min", "Min can't be > Max");
                }
                _min = value;
            }
        }

        public double Max {
            get { return _max; }
            set {
                // Max is checked against the current Min. To move [5,6] to [0,1], set Min first.
                if (value < Min) {
                    throw new ArgumentOutOfRangeException("Max", "Max can't be < Min");
                }
                _max = value;
            }
        }
    }
}
