namespace Evtetix.Cvb.Minos {
    using System;
    using System.Runtime.InteropServices;
    using Evtetix.Cvb.Minos.Properties;
    using Evtetix.Cvb.Runtime.InteropServices;

    /// <summary>
    /// Represents the pixel position and the name of a model found during analysis of an image.
    /// </summary>
    public struct SearchResult : IPosition, INamed, IQualified {
        /// <summary>
        /// This field is the only mutable one, so that Correlation can rename results after
        /// conversion.
        /// </summary>
        private string name_;
        private readonly double quality_;
        private readonly Point2Dd position_;
        private readonly Point2Dd advanceVector_;

        internal SearchResult(string className, double quality, Point2Dd position, Point2Dd advanceVector) {
            this.name_ = className;
            this.quality_ = quality;
            this.position_ = position;
            this.advanceVector_ = advanceVector;
        }

        /// <summary>
        /// A zero handle yields null, not an empty array. When releaseNativeResults is false, the
        /// native list stays with the caller. The handle is passed by ref because the release call
        /// takes it by reference.
        /// </summary>
        internal static SearchResult[] CreateResultListFromNativeResults(ref IntPtr Results, bool releaseNativeResults) {
            if(Results == IntPtr.Zero) {
                return null;
            }

            int nrResults = MinosLib.SearchResultsCount(Results);
            SearchResult[] ret = new SearchResult[nrResults];

            for(int i = 0; i < nrResults; i++) {
                int nID;
                double dQuality = 0.0;
                double dXPos = 0.0;
                double dYPos = 0.0;
                double dDX = 0.0;
                double dDY = 0.0;
                IntPtr strID = IntPtr.Zero;
                // Lambdas cannot capture a ref parameter, so the handle is copied into a local
                // before the calls below use it.
                IntPtr tempResults = Results;
                StringUtilities.UnmanagedStringCall(
                    () => { MinosLib.SearchResultW(tempResults, i, out dQuality, out dXPos, out dYPos, out dDX, out dDY, out strID, out nID); },
                    () => { MinosLib.SearchResult(tempResults, i, out dQuality, out dXPos, out dYPos, out dDX, out dDY, out strID, out nID); }
                    );

                // A result without a native name string ends up with an empty name, never null.
                string name = string.Empty;

                if(strID != IntPtr.Zero) {
                    //Minos will return an ansi string when talking to cvb 2.x and a unicode string when talking to cvb 3.x.
                    name = StringUtilities.UnmanagedStringCall(
                        () => { return Marshal.PtrToStringUni(strID); },
                        () => { return Marshal.PtrToStringAnsi(strID); }
                        );
                }

                // The advance vector is stored exactly as the native list reports it.
                ret[i] = new SearchResult(name, dQuality, new Point2Dd(dXPos, dYPos), new Point2Dd(dDX, dDY));
            }

            if(releaseNativeResults) {
                MinosLib.ReleaseResults(ref Results);
            }

            return ret;
        }

        /// <summary>
        /// Name of the model.
        /// </summary>
        public string Name {
            get { return this.name_; }
            internal set { this.name_ = value; }
        }

        /// <summary>
        /// A value indicating how good, that is, close, the model matches the data in the image.
        /// </summary>
        /// <remarks>
        /// Quality is expressed as a confidence value ranging between 0 and 1, inclusive, where 1 perfectly matches the model 
        /// or a match is perfectly unambiguous, and 0 means no match was found.<br/>
        /// However, the value of 1 may also stem from a recognition error, so think this through very carefully!
        /// </remarks>
        public double Quality {
            get { return this.quality_; }
        }

        /// <summary>
        /// The sub-pixel position of the model origin inside the image.
        /// </summary>
        public Point2Dd Position {
            get { return this.position_; }
        }

        /// <summary>
        /// Gets the column (or X) coordinate of the Search Result.
        /// </summary>
        public double X {
            get { return this.position_.X; }
        }

        /// <summary>
        /// Gets the row (or Y) coordinate of the Search Result.
        /// </summary>
        public double Y {
            get { return this.position_.Y; }
        }

        /// <summary>
        /// A Point2Dd struct indicating the relative position and direction of a recognized feature in the advancement phase of the recognition process.
        /// </summary>
        public Point2Dd AdvanceVector {
            get { return this.advanceVector_; }
        }

        /// <summary>
        /// Returns a string that represents the current <see cref="Evtetix.Cvb.Minos.SearchResult"/> object.
        /// </summary>
        /// <returns>A string that represents the current <see cref="Evtetix.Cvb.Minos.SearchResult"/> object.</returns>
        public override string ToString() {
            // Quality is printed with three decimals, so 0.98765 appears as 0.988 using the
            // current culture's decimal separator.
            return string.Format("[Class name: {0}, @({1}), Q={2}]", this.name_, this.position_, this.quality_.ToString("F3"));
        }

        /// <summary>
        /// Returns a value indicating if the current <see cref="Evtetix.Cvb.Minos.SearchResult"/> object equals an object.
        /// </summary>
        /// <param name="obj">Object to compare this instance to.</param>
        /// <returns>true if the objects are equal; otherwise false.</returns>
        public override bool Equals(object obj) {
            // A null or any non-SearchResult object is never equal to this one.
            if(!(obj is SearchResult)) {
                return false;
            }

            return (this == (SearchResult)obj);
        }

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        /// <returns>A 32 bit signed integer hash code for this <see cref="Evtetix.Cvb.Minos.SearchResult"/> instance.</returns>
        public override int GetHashCode() {
            return base.GetHashCode();
        }

        #region Operator overloads

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="lhs">Left hand operand.</param>
        /// <param name="rhs">Right hand operand.</param>
        /// <returns>true if equal; otherwise false.</returns>
        public static bool operator ==(SearchResult lhs, SearchResult rhs) {
            // Do not use the Object.ReferenceEquals method since a ValueType is passed by value to the method.
            if(lhs.name_ != rhs.name_) {
                // All four fields must match, and quality is compared as an exact double with no
                // tolerance.
                return false;
            }
            if(lhs.position_ != rhs.position_) {
                return false;
            }
            if(lhs.quality_ != rhs.quality_) {
                return false;
            }
            if(lhs.advanceVector_ != rhs.advanceVector_) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        /// <param name="lhs">Left hand operand.</param>
        /// <param name="rhs">Right hand operand.</param>
        /// <returns>true if unequal; otherwise false.</returns>
        public static bool operator !=(SearchResult lhs, SearchResult rhs) {
            return !(lhs == rhs);
        }

        #endregion

        /// <summary>
        /// Gets an empty search result.
        /// </summary>
        public static readonly SearchResult Empty = new SearchResult(string.Empty, 0.0, Point2Dd.Empty, Point2Dd.Empty);
    }
}
