using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Evtetix.Cvb.GenApi;

namespace Evtetix.Cvb.GevServer
{
    /// <summary>
    /// Represents a value 
    /// </summary>
    [DebuggerDisplay("{ToDebugString()}")]
    public struct ValueVariant<T1, T2> : IStrongBox
    {
        /// <summary>
        /// A single object field holds either alternative; null means empty, and the default struct
        /// starts out empty.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private object _value;
        
        public ValueVariant(T1 value)
        {
            _value = value;
        }

        public ValueVariant(T2 value)
        {
            _value = value;
        }

        object IStrongBox.Value
        {
            get { return _value; }
            set
            {
                // A null assignment empties the variant instead of being type-checked.
                if (value == null)
                {
                    _value = null;
                    return;
                }
                if (!(value is T1 || value is T2))
                    throw new InvalidCastException(string.Format("{0} is not of {1} or {2}", value.GetType(), typeof(T1), typeof(T2)));
                _value = value;
            }
        }

        /// <summary>
        /// Is a value present?
        /// </summary>
        public bool IsSet { get { return _value != null; } }

        /// <summary>
        /// Removes value from the variant.
        /// </summary>
        public void Reset() { _value = null; }
        
        /// <summary>
        /// A value-type T2 held here is boxed, so the is checks still work; IsT1 and IsT2 are both
        /// false when the variant is empty.
        /// </summary>
        public bool IsT1 { get { return _value is T1; } }

        public T1 AsT1()
        {
            if (_value is T1)
                return (T1) _value;
            throw new InvalidCastException(string.Format("Stored value is not of type {0}", typeof (T1)));
        }

        /// <summary>
        /// Assign changes the stored alternative in place; because this is a struct, copies made
        /// earlier keep their old value.
        /// </summary>
        public void Assign(T1 value) { _value = value; }

        public static implicit operator ValueVariant<T1, T2>(T1 value) { return new ValueVariant<T1, T2>(value); }
        /// <summary>
        /// The implicit conversions out of the variant throw InvalidCastException when the other
        /// alternative is stored.
        /// </summary>
        public static implicit operator T1(ValueVariant<T1, T2> value) { return value.AsT1(); }

        public bool IsT2 { get { return _value is T2; } }

        public T2 AsT2()
        {
            if (_value is T2)
                return (T2)_value;
            throw new InvalidCastException(string.Format("Stored value is not of type {0}", typeof(T2)));
        }

        public void Assign(T2 value) { _value = value; }

        public static implicit operator ValueVariant<T1, T2>(T2 value) { return new ValueVariant<T1, T2>(value); }
        public static implicit operator T2(ValueVariant<T1, T2> value) { return value.AsT2(); }

        /// <summary>
        /// Converts this variant into another variant by casting each of the types this variant may
        /// hold to variant types O1 and O2.
        /// </summary>
        /// <typeparam name="O1">Type to view T1 as.</typeparam>
        /// <typeparam name="O2">Type to view T2 as.</typeparam>
        /// <returns>A ValueVariant{O1,O2} instance with the same value as this instance</returns>
        /// <exception cref="InvalidCastException">If variant could not be converted.</exception>
        public ValueVariant<O1, O2> ToVariant<O1, O2>()
        {
            // An empty variant converts to an empty one instead of throwing.
            if (_value == null)
                return new ValueVariant<O1, O2>();

            // Succeeds only when the declared T1 itself is assignable to O1; the runtime type of
            // the stored value is not consulted.
            if (IsT1 && typeof(O1).IsAssignableFrom(typeof(T1)))
                return (O1) _value;
            if (IsT2 && typeof(O2).IsAssignableFrom(typeof(T2)))
                return (O2) _value;
            throw new InvalidCastException("Could not convert T1/T2 to O1/O2");
        }

        private string ToDebugString()
        {
            if (IsT1) return string.Format("{0} = {1}", typeof(T1).Name, AsT1());
            if (IsT2) return string.Format("{0} = {1}", typeof(T2).Name, AsT2());
            return "<null>";
        }
    }
}
