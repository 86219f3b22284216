/*
 * Holds the settings for ICP alignment in a public class and copies them into an internal struct
 * that is handed to native alignment calls, such as the one in Curve.Align. The class constructor
 * seeds every value from AlignmentConfiguration.Default, and ToAlignmentConfiguration copies them
 * field by field. Both types apply the same checks in their setters: MaxIterations must be at
 * least 1, and the three doubles must be strictly positive.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Foundation
{
    /// <summary>
    /// Configuration for the functions used in an ICP alignment
    /// </summary>
    public class AlignmentSettings
    {
        /// <summary>
        /// These backing fields are written only through the property setters below, so once
        /// construction finishes they hold only values that passed validation.
        /// </summary>
        private int _maxIterations;
        private double _tolerance;
        private double _minImprovement;
        private double _correspondence;

        /// <summary>
        /// Maximum number of iterations.
        /// </summary>
        public int MaxIterations
        {
            get => _maxIterations;
            set
            {
                // The check is on whole iterations, so 0 and any negative value throw, and 1 is
                // the smallest value accepted.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(MaxIterations), "MaxIterations must be > 0");
                }

                _maxIterations = value;
            }
        }

        /// <summary>
        /// minimum distance between two iterations.
        /// </summary>
        public double Tolerance
        {
            get => _tolerance;
            set
            {
                // Zero is rejected along with negatives, because the test is value <= 0.0. A value
                // such as 1e-12 still passes.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Tolerance), "Tolerance must be > 0");
                }

                _tolerance = value;
            }
        }

        /// <summary>
        /// Minimum improvement between two iterations.
        /// </summary>
        public double MinImprovement
        {
            get => _minImprovement;
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(MinImprovement), "MinImprovement must be > 0");
                }

                _minImprovement = value;
            }
        }

        /// <summary>
        /// Fraction of points certain to have a correspondence in the target.
        /// </summary>
        public double Correspondence
        {
            get => _correspondence;
            set
            {
                // Only a lower bound is enforced here: 0.0 throws, but values above 1.0 pass this
                // setter unchanged.
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Correspondence), "Correspondence must be > 0");
                }

                _correspondence = value;
            }
        }

        /// <summary>
        /// Perform registration using only centroids.
        /// </summary>
        public bool Prealign { get; set; }

        /// <summary>
        /// Returns an instance of <see cref="AlignmentSettings"/>.
        /// </summary>
        public AlignmentSettings()
        {
            // Each default is assigned through a setter, so it passes the same range checks as a
            // caller's value. With the defaults, MaxIterations becomes 50 and Correspondence
            // becomes 0.9.
            AlignmentConfiguration alignment = AlignmentConfiguration.Default;
            MaxIterations = alignment.MaxIterations;
            Tolerance = alignment.Tolerance;
            MinImprovement = alignment.MinImprovement;
            Correspondence = alignment.Correspondence;
            Prealign = alignment.Prealign;
        }

        /// <summary>
        /// The struct's setters repeat the same checks. Every value copied from this class has
        /// already passed them, so the copy does not throw.
        /// </summary>
        internal AlignmentConfiguration ToAlignmentConfiguration()
        {
            return new AlignmentConfiguration()
            {
                MaxIterations = MaxIterations,
                Tolerance = Tolerance,
                MinImprovement = MinImprovement,
                Correspondence = Correspondence,
                Prealign = Prealign
            };
        }
    }

    /// <summary>
    /// Sequential layout keeps the fields in declaration order: the int, then the three doubles,
    /// then the Prealign backing field. Interop marshalling depends on that order, so reordering or
    /// inserting fields changes what the native side receives.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AlignmentConfiguration
    {
        private int _maxIterations;
        private double _tolerance;
        private double _minImprovement;
        private double _correspondence;

        /// <summary>
        /// The object initializer runs the validating setters, so the defaults are checked once
        /// when the type is initialized.
        /// </summary>
        public static readonly AlignmentConfiguration Default = new AlignmentConfiguration
        {
            MaxIterations = 50,
            Tolerance = 0.000001,
            MinImprovement = 0.001,
            Correspondence = 0.9,
            Prealign = false
        };

        public int MaxIterations
        {
            get => _maxIterations;
            set
            {
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException(nameof(MaxIterations), "MaxIterations must be > 0");
                }

                _maxIterations = value;
            }
        }

        public double Tolerance
        {
            get => _tolerance;
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Tolerance), "Tolerance must be > 0");
                }

                _tolerance = value;
            }
        }

        public double MinImprovement
        {
            get => _minImprovement;
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(MinImprovement), "MinImprovement must be > 0");
                }

                _minImprovement = value;
            }
        }

        public double Correspondence
        {
            get => _correspondence;
            set
            {
                if (value <= 0.0)
                {
                    throw new ArgumentOutOfRangeException(nameof(Correspondence), "Correspondence must be > 0");
                }

                _correspondence = value;
            }
        }

        public bool Prealign { get; set; }
    }
}
