using System.Collections.Generic;

namespace Evtetix.Cvb.Collections.Generic
{
    /// <summary>
    /// Read-only wrapper around a list; changes through the wrapper throw NotSupportedException.
    /// </summary>
    public class ReadOnlyCollection<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
    {
        public ReadOnlyCollection(IList<T> list)
            : base(list)
        {
        }
    }
}
