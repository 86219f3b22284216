using System;
using System.Diagnostics;
using static Evtetix.Cvb.Runtime.InteropServices.Processing;

using VoidBinding = Evtetix.Cvb.Runtime.InteropServices.Processing.StandardProcessingFunctionVoid;

namespace Evtetix.Cvb.Driver
{
	/// <summary>
	/// Sends software triggers through the owning device's handle and keeps no other state.
	/// </summary>
	[DebuggerDisplay("")]
	class SoftwareTrigger : ISoftwareTrigger
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Device _parent;

		public SoftwareTrigger(Device parent)
		{
			_parent = parent;
		}

		/// <summary>
		/// Gets the owning <see cref="Device"/>.
		/// </summary>
		public Device Parent => _parent;

		/// <summary>
		/// Sends a software trigger signal.
		/// </summary>
		public void Send()
		{
			// The parameterless form sends trigger id 0.
			Send(0);
		}

		/// <summary>
		/// Sends a software trigger signal with the specified <paramref name="id"/>.
		/// </summary>
		public void Send(int id)
		{
			// Disposal is checked before the device handle is passed to the driver.
			if (Parent.IsDisposed)
				throw new ObjectDisposedException(Parent.GetType().Name);
			StandardProcessing(() => DriverLib.STTrigger(Parent.Handle, id));
		}
	}
}
