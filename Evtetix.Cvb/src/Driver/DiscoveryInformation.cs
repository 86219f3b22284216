/*
 * Gives a lightweight view of one entry in a discovery result list. The struct holds only its
 * parent list and its position, reads each property on demand from the native discovery object,
 * and writes GenApi features or parameters back to it. The indexer, TryGetProperty and the
 * enumerator all go through InternalTryGetProperty, which returns a failure as an exception object
 * instead of throwing it. Every native call uses the parent's handle, so disposal of the parent is
 * checked before each read or write. The nested debugger view shows the layer, the access token
 * and all readable properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Evtetix.Cvb.Driver.Exceptions;
using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Driver
{
    [DebuggerTypeProxy(typeof(DiscoveryInformationDebuggerView))]
    [DebuggerDisplay("{" + nameof(DisplayText) + "}")]
    public struct DiscoveryInformation : IEnumerable<KeyValuePair<DiscoveryProperties, string>>
    {
        /// <summary>
        /// Every copy of this struct shares this list, so disposing the list makes all of its
        /// entries unusable.
        /// </summary>
        private DiscoveryInformationList parent;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IntPtr _index;

        internal DiscoveryInformation(DiscoveryInformationList parent, int index)
        {
            this.parent = parent;
            _index = new IntPtr(index);
        }

        /// <summary>
        /// Gives the debugger caption: the path of the parsed access token, or the text of
        /// ModuleLayer.Unknown when reading or parsing fails for any reason, including a disposed
        /// parent.
        /// </summary>
        internal string DisplayText
        {
            get
            {
                try
                {
                    return Cvb.Driver.AccessToken.Parse(AccessToken).Path;
                }
                catch
                {
                    return ModuleLayer.Unknown.ToString();
                }
            }
        }

        public DiscoveryInformationList Parent
        {
            get => parent;
            private set => parent=value;
        }

        public int Index => _index.ToInt32();

        public IEnumerator<KeyValuePair<DiscoveryProperties, string>> GetEnumerator()
        {
            // Distinct drops enum names that share one value, so each property id is queried once;
            // ids the entry cannot supply are skipped silently.
            foreach (var id in Enum.GetValues(typeof(DiscoveryProperties)).Cast<DiscoveryProperties>().Distinct())
            {
                if (TryGetProperty(id, out var prop))
                    yield return new KeyValuePair<DiscoveryProperties, string>(id, prop);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => AccessToken;

        public string AccessToken => this[DiscoveryProperties.AccessToken];

        public ModuleLayer DiscoveryLayer
        {
            get
            {
                try
                {
                    // The layer is read as decimal text, so "2" becomes (ModuleLayer)2; a missing
                    // value, a disposed parent or non-numeric text all yield Unknown.
                    return (ModuleLayer)int.Parse(this[DiscoveryProperties.DiscoveryLayer]);
                }
                catch
                {
                    return ModuleLayer.Unknown;
                }
            }
        }

        public string this[DiscoveryProperties id]
        {
            get
            {
                // Rethrows the exception that InternalTryGetProperty built, so callers see either
                // ObjectDisposedException or the CvbException built from the native result.
                var exception = InternalTryGetProperty(id, out var property);
                if (exception != null)
                    throw exception;

                return property;
            }
        }

        public bool TryGetProperty(DiscoveryProperties id, out string property)
        {
            // Any failure, including a disposed parent, returns false with property set to null.
            return InternalTryGetProperty(id, out property) == null;
        }

        private Exception InternalTryGetProperty(DiscoveryProperties id, out string property)
        {
            if (Parent.IsDisposed)
            {
                property = null;
                return new ObjectDisposedException(nameof(DiscoveryInformationList));
            }

            // Lambdas inside a struct cannot capture this, so a local copy is taken for the native
            // query delegates.
            var self = this;
            try
            {
                // Supplies both a wide-character and a narrow-character query; results of zero or
                // more count as success, and a negative result becomes a CvbException that the
                // catch below turns into the return value.
                property = StringUtilities.GetUnmanagedString<int, IntPtr>(new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    (StringBuilder s, ref IntPtr len) => DriverLib.DOEntryGetInfoW(self.Parent.Handle, self._index, (int)id, s, ref len),
                    (StringBuilder s, ref IntPtr len) => DriverLib.DOEntryGetInfo(self.Parent.Handle, self._index, (int)id, s, ref len)
                },
                x => x >= 0,
                r => { throw CvbException.FromCvbResult(r); });
            }
            catch (Exception ex)
            {
                property = null;
                return ex;
            }

            return null;
        }

        public void SetGenApiFeature(string nodeMapId, string featureName, string featureValue)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException(nameof(DiscoveryInformationList));
            if (nodeMapId == null)
                throw new ArgumentNullException(nameof(nodeMapId));
            if (featureName == null)
                throw new ArgumentNullException(nameof(featureName));
            if (featureValue == null)
                throw new ArgumentNullException(nameof(featureValue));

            var self = this;
            // Uses the same wide and narrow pair as property reads; a negative native result
            // raises CvbException.
            var result = StringUtilities.UnmanagedStringCall<int>(new Func<int>[]
            {
                () => DriverLib.DOSetFeatureW(self.Parent.Handle, self._index, nodeMapId, featureName, featureValue),
                () => DriverLib.DOSetFeature(self.Parent.Handle, self._index, nodeMapId, featureName, featureValue)
            });
            if (result < 0)
                throw CvbException.FromCvbResult(result);
        }

        public void SetParameter(string name, string value)
        {
            if (Parent.IsDisposed)
                throw new ObjectDisposedException(nameof(DiscoveryInformationList));
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            var self = this;
            var result = StringUtilities.UnmanagedStringCall<int>(new Func<int>[]
            {
                () => DriverLib.DOSetParameterW(self.Parent.Handle, self._index, name, value),
                () => DriverLib.DOSetParameter(self.Parent.Handle, self._index, name, value)
            });
            if (result < 0)
                throw CvbException.FromCvbResult(result);
        }
    }

    internal sealed class DiscoveryInformationDebuggerView
    {
        private DiscoveryInformation _discovery;

        public DiscoveryInformationDebuggerView(DiscoveryInformation discovery)
        {
            _discovery = discovery;
        }

        public ModuleLayer DiscoveryLayer
        {
            get => _discovery.DiscoveryLayer;
        }

        public string AccessToken
        {
            get => _discovery.AccessToken;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Pair[] Items
        {
            // Enumerates the entry again each time the debugger expands it, so every property is
            // read anew from the native object.
            get => _discovery.Select(p => new Pair { Property = p.Key, Value = p.Value }).ToArray();
        }

        /// <summary>
        /// Each pair appears in the debugger named by its property id, with its string value as the
        /// display.
        /// </summary>
        [DebuggerDisplay("{" + nameof(Value) + "}", Name = "{" + nameof(Property) + "}")]
        public struct Pair
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public DiscoveryProperties Property;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public string Value;
        }
    }
}
