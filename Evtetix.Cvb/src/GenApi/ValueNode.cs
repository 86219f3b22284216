using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Cvb = Evtetix.Cvb;
using Runtime = Evtetix.Cvb.Runtime;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// Represents a node with a single value (IValue).
    /// <para></para>
    /// See the GenAPI interface documentation for more details.
    /// </summary>
    public abstract class ValueNode : Node, IValueNode
    {
        /// <summary>
        /// Initializes internal stuff just like handle, native map, etc.
        /// </summary>
        internal ValueNode(NodeMap parent, IntPtr handle)
            : base(parent, handle)
        {
        }

        /////////////////////////////////////////////////////////////////////////////
        #region Public Methods

        /// <summary>
        /// Sets the value of the node.
        /// </summary>
        /// <param name="value">Value to set.</param>
        public virtual void FromString(string value)
        {
            // Windows uses the wide-character setter and Linux the narrow one. The array order,
            // Windows first and Linux second, is what UnmanagedStringCall expects. The result code
            // of the chosen setter is handed to NativeCall.
            NativeCall(() =>
            {
                return StringUtilities.UnmanagedStringCall
                (
                    new Func<int>[]
                    {
                        // windows
                        () => GenApiLib.NSetAsStringW(Handle, value),

                        // linux
                        () => GenApiLib.NSetAsString(Handle, value)
                    }
                );
            });
        }


        /// <summary>
        /// Gets a formatted string of the node value.
        /// </summary>
        /// <returns>String of current node value.</returns>
        public override string ToString()
        {
            // This makes two native calls. The first, with a null builder, only reports the needed
            // length; the second fills a builder of that size. A negative result code is handed to
            // RaiseNativeCallException, and GetUnmanagedString returns null after that callback.
            return StringUtilities.GetUnmanagedString
            (
                new StringUtilities.StringQuery<int, IntPtr>[]
                {
                    // windows
                    (StringBuilder s, ref IntPtr len) => GenApiLib.NGetAsStringW(Handle, s, ref len),

                    // linux
                    (StringBuilder s, ref IntPtr len) => GenApiLib.NGetAsString(Handle, s, ref len),
                },

                // on success
                x => x >= 0,


                // on failure
                (int result) => RaiseNativeCallException(result)
            );
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Public Properties

        /// <summary>
        /// Indicates the level of verification when the value of the node is
        /// set and retrieved. If the VerifyMode of the node is
        /// <see cref="ReadWriteVerify.None"/>, there is exactly only one acquisition,
        /// and no special verification will be performed. If the VerifyMode has
        /// set any of the three verification flags (ReadBack, CheckRange, ThrowOnError),
        /// these flags should be queried first to get some information about which
        /// actions are applied.
        /// A CVB driver should at least support the two modes
        /// <see cref="ReadWriteVerify.None"/> or
        /// <see cref="ReadWriteVerify.ReadBack"/>
        /// at the first GenICam compliant level or higher.
        /// <para></para>
        /// See the GenAPI interface documentation for more details.
        /// </summary>
        public ReadWriteVerify VerifyMode
        {
            get
            {
                // The native mode comes back as an int and is cast straight to ReadWriteVerify, so
                // values without a named member pass through unchanged.
                return (ReadWriteVerify)NativeCall<int>((out int mode) =>
                {
                    return GenApiLib.NGetVerifyMode(Handle, out mode);
                });
            }
            set
            {
                NativeCall(() =>
                {
                    // The flags travel as a single int, so combined flags reach native code as
                    // they are.
                    return GenApiLib.NSetVerifyMode(Handle, (int)value);
                });
            }
        }

        /// <summary>
        /// Returns true if the feature is streamable, returns False if the feature
        /// is not streamable. If a feature is not streamable, the value of the
        /// feature will always be available independent from the composite stream.
        /// If the feature is streamable, its value will be taken from the stream at
        /// the time the composite was delivered by your device driver.
        /// For example width and height do not change from complete to complete, so
        /// their values are not streamed in the composite, thus they
        /// are not streamable.
        /// </summary>
        public bool IsStreamable
        {
            get
            {
                // This is read from node info on every access; it is not cached like IsSelected.
                return GetInfoAsBool(NodeInfo.Streamable);
            }
        }

        /// <summary>
        /// Returns true if the node is selected by any selector.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // This is computed once on the first read and never refreshed, because the field
                // is private and only set here. Changes to the selecting nodes after that first
                // read are not reflected for this instance.
                if (!_isSelected.HasValue)
                {
                    _isSelected = GetDependentNodeCount(NodeList.Selecting) > 0;
                }
                return _isSelected.Value;
            }
        }

        /// <summary>
        /// Returns a list of selector nodes that select this node.
        /// </summary>
        public IEnumerable<SelectorNode> SelectingNodes
        {
            get
            {
                return GetDependentNodes<SelectorNode>(NodeList.Selecting);
            }
        }

        /// <summary>
        /// Returns the polling time associated with this node.
        /// </summary>
        public TimeSpan PollingTime
        {
            get
            {
                var time = GetInfoAsInt(NodeInfo.PollingTime);
                // Zero and negative values both map to TimeSpan.Zero. For example, 250 gives 250
                // ms, and -1 gives zero.
                if (time > 0)
                {
                    return TimeSpan.FromMilliseconds(time);
                }

                return TimeSpan.Zero;
            }
        }
        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Public Methods

        /// <summary>
        /// Invalidates the node.
        /// This means that possible cached, not streamable values (used with a GenICam device)
        /// will be marked invalid and will be reacquired as soon as its value is needed.
        /// Every node other than the camera knows the invalidate as a no operation.
        /// </summary>
        public void Invalidate()
        {
            NativeCall(() =>
            {
                // Only this node is invalidated. The result code goes to NativeCall like every
                // other call in this class.
                return GenApiLib.NInvalidate(Handle);
            });
        }

        #endregion


        /////////////////////////////////////////////////////////////////////////////
        #region Private methods and instance variables

        /// <summary>
        /// Caches if the node is actually selected by a selector.
        /// This would be expensive to query each time the access check is performed.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool? _isSelected;
        #endregion
    }
}
