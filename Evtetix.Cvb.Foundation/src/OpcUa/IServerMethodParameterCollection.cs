using System.Collections.Generic;

namespace Evtetix.Cvb.Foundation.OpcUa
{
    /// <summary>
    /// Provides method to manage a collection of method parameters on the server.
    /// </summary>
    public interface IServerMethodParameterCollection : ICollection<IMethodParameter>
    {
        /// <summary>
        /// Adds a new method parameter to the collection.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="dataType">Data type of the parameter.</param>
        void Add(string name, DataType dataType);
    }
}
