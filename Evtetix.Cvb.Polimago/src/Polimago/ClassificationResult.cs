using System;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// A small struct containing a name and a quality value.
    /// </summary>
    public readonly struct ClassificationResult
        :
        INamed,
        IQualified,
        IEquatable<ClassificationResult>
    {
        /// <summary>
        /// Name comes from the native label buffer and Quality from the native confidence output.
        /// </summary>
        internal ClassificationResult(string name, double quality)
            :
            this()
        {
            this.Name = name;
            this.Quality = quality;
        }

        /// <summary>
        /// Returns the string match for the respective classification result.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Returns the quality of the classificaiton result.
        /// </summary>
        public double Quality { get; }

        /// <summary>
        /// Equality.
        /// </summary>
        /// <param name="obj">Another Polimago classification result.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public bool Equals(ClassificationResult obj)
        {
            // Routes through == so that both equality paths always agree.
            return this == obj;
        }

        /// <summary>
        /// Object equality.
        /// </summary>
        /// <param name="obj">Another object.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return (obj is ClassificationResult) && Equals((ClassificationResult)obj);
        }

        /// <summary>
        /// GetHashCode implementation.
        /// </summary>
        /// <returns>Hash code of classification result object.</returns>
        public override int GetHashCode()
        {
            // Uses the same two fields as ==, so equal results get equal hash codes.
            return Name.GetHashCode() | Quality.GetHashCode();
        }

        /// <summary>
        /// Equality.
        /// </summary>
        /// <param name="lhs">A classification result.</param>
        /// <param name="rhs">Another classification result.</param>
        /// <returns>true if equal, false otherwise.</returns>
        public static bool operator ==(ClassificationResult lhs, ClassificationResult rhs)
        {
            // Name is compared ordinally and case-sensitively, and Quality is compared exactly.
            return lhs.Name == rhs.Name && lhs.Quality == rhs.Quality;
        }

        /// <summary>
        /// Inequality.
        /// </summary>
        /// <param name="lhs">A classification result.</param>
        /// <param name="rhs">Another classification result.</param>
        /// <returns>true if not equal, false otherwise.</returns>
        public static bool operator !=(ClassificationResult lhs, ClassificationResult rhs)
        {
            return !(lhs == rhs);
        }
    }
}
