using System;
using JetBrains.Annotations;

namespace Evtetix.Cvb.CodeReader.Config
{
    /// <summary>
    /// Base class for the configuration of barcode symbologies.
    /// </summary>
    [PublicAPI]
    public abstract class ConfigBase
    {
        /// <summary>
        /// The symbology id is also used as the property key that switches that symbology on or
        /// off.
        /// </summary>
        private readonly CVCRSymbologies _enableDefinition;

        /// <summary>
        /// Gets whether the barcode symbology is enabled.
        /// </summary>
        public virtual bool IsEnabled
        {
            // Virtual so that a derived class could enable a symbology in another way. Nonzero
            // reads as enabled.
            get => Convert.ToBoolean(Decoder.GetIntProperty(_enableDefinition));
            set => Decoder.SetIntProperty(_enableDefinition, Convert.ToInt32(value));
        }

        /// <summary>
        /// Gets the decoder instance.
        /// </summary>
        protected Decoder Decoder { get; }

        /// <summary>
        /// Internal, so only this assembly can create configurations.
        /// </summary>
        internal ConfigBase(Decoder decoder, CVCRSymbologies enableDefinition)
        {
            // A null decoder fails here rather than on the first property access.
            Decoder = decoder ?? throw new ArgumentNullException(nameof(decoder));
            _enableDefinition = enableDefinition;
        }
    }

    /// <summary>
    /// Allow a fluent syntax in the code reader configuration.
    /// </summary>
    public abstract class ConfigBase<T>
        : ConfigBase
        where T : ConfigBase<T>
    {
        /// <summary>
        /// T must be the deriving class itself, so SetEnabled can return the concrete type for
        /// chaining.
        /// </summary>
        internal ConfigBase(Decoder decoder, CVCRSymbologies enableDefinition)
            : base(decoder, enableDefinition)
        { }

        /// <summary>
        /// Sets whether the barcode symbology is enabled or not.
        /// </summary>
        /// <param name="enabled">Indicates whether the barcode symbology is enabled.</param>
        public T SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            // The cast is valid only while each subclass passes itself as T, as every class shown
            // does.
            return (T)this;
        }
    }
}
