/*
 * Wraps a dictionary in the read-only base type and makes it public again through Dictionary,
 * which returns the base's stored dictionary.
 */
namespace Evtetix.Cvb.Collections.Generic
{
    public class ReadOnlyDictionary<TKey, TValue> : ReadOnlyDictionaryBase<TKey, TValue>
    {
        public ReadOnlyDictionary(System.Collections.Generic.IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }

        public System.Collections.Generic.IDictionary<TKey, TValue> Dictionary
        {
            get
            {
                return base.Dictionary;
            }
        }
    }
}
