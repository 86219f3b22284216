/*
 * Immutable result of a classifier search, holding a class name, class index, confidence and
 * position; Quality returns the same value as Confidence. Equality compares all four fields, and
 * both Equals and == rely on the != operator.
 */
using System;

namespace Evtetix.Cvb.Manto
{
    public readonly struct SearchResult : IPosition, IQualified, INamed
    {
        /// <summary>
        /// Marks the absence of a match: an empty name, class index -1, zero confidence and
        /// Point2Dd.Empty.
        /// </summary>
        public static readonly SearchResult Empty = new SearchResult(String.Empty, -1, 0.0, Point2Dd.Empty);

        private readonly Point2Dd position_;
        private readonly double confidence_;
        private readonly Int32 classIndex_;
        private readonly String name_;

        internal SearchResult(String name, Int32 classIndex, double confidence, Point2Dd position)
        {
            name_ = name;
            classIndex_ = classIndex;
            confidence_ = confidence;
            position_ = position;
        }

        public Point2Dd Position
        {
            get { return position_; }
        }

        public double X
        {
            get { return position_.X; }
        }

        public double Y
        {
            get { return position_.Y; }
        }

        public double Confidence
        {
            get { return confidence_; }
        }

        public double Quality
        {
            get { return confidence_; }
        }

        public Int32 ClassIndex
        {
            get { return classIndex_; }
        }

        public String Name
        {
            get { return name_; }
        }

        public override String ToString()
        {
            return String.Format("[Class name_: {0}, @({1}), Q={2}]", name_, position_, confidence_.ToString("F3"));
        }

        public override Boolean Equals(Object obj)
        {
            // Any object that is not a SearchResult, null included, is unequal.
            if (!(obj is SearchResult)) return false;
            return this == (SearchResult)obj;
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        public static Boolean operator ==(SearchResult lhs, SearchResult rhs)
        {
            // == is defined as the negation of !=, so the field comparisons live in one place.
            return !(lhs != rhs);
        }

        public static Boolean operator !=(SearchResult lhs, SearchResult rhs)
        {
            if (lhs.name_ != rhs.name_) return true;
            if (lhs.position_ != rhs.position_) return true;
            // Confidence is compared exactly, so values that differ only in the last bit count as
            // different results.
            if (lhs.confidence_ != rhs.confidence_) return true;
            if (lhs.classIndex_ != rhs.classIndex_) return true;
            return false;
        }
    }
}
