using Evtetix.Cvb.Runtime.InteropServices;
using System;

namespace Evtetix.Cvb.GevServer
{
	/// <summary>
	/// A floating point node for one floating point register
	/// </summary>
	public class Float32RegNode : FloatRegNode
	{
		#region Constructors
		/// <summary>
		/// Creates a new instance of class <see cref="Float32RegNode"/>
		/// </summary>
		public Float32RegNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{ }

		/// <summary>
		/// Creates a new instance of class <see cref="Float32RegNode"/> with the appropriate register address
		/// </summary>
		public Float32RegNode(string name, long address)
			: this(ParseName(name), ParseNamespace(name), address)
		{ }

		/// <summary>
		/// Creates a new instance of class <see cref="Float32RegNode"/>
		/// </summary>
		public Float32RegNode(string name, Namespace nameSpace)
			: this(name, nameSpace, -1) { }


		/// <summary>
		/// Creates a new instance of class <see cref="Float32RegNode"/> with the appropriate register address
		/// </summary>
		public Float32RegNode(string name, Namespace nameSpace, long address)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateFloat32RegNodeW(EnsureNodeNameOnly(name), nameSpace, address),
				() => GevServerLib.CreateFloat32RegNode(EnsureNodeNameOnly(name), nameSpace, address)
					 ))
		{ }
		/// <summary>
		/// This wraps an existing native handle without creating a new node.
		/// </summary>
		internal Float32RegNode(IntPtr handle)
			: base(handle)
		{ }
		#endregion
	}

	/// <summary>
	/// A floating point node for one floating point register
	/// </summary>
	public class Float64RegNode : FloatRegNode
	{
		#region Constructors
		/// <summary>
		/// Creates a new instance of class <see cref="Float64RegNode"/>
		/// </summary>
		public Float64RegNode(string name)
			: this(ParseName(name), ParseNamespace(name))
		{ }

		/// <summary>
		/// Creates a new instance of class <see cref="Float64RegNode"/> with the appropriate register address
		/// </summary>
		public Float64RegNode(string name, long address)
			: this(ParseName(name), ParseNamespace(name), address)
		{ }

		/// <summary>
		/// Creates a new instance of class <see cref="Float64RegNode"/>
		/// </summary>
		public Float64RegNode(string name, Namespace nameSpace)
			: this(name, nameSpace, -1) { }


		/// <summary>
		/// Creates a new instance of class <see cref="Float64RegNode"/> with the appropriate register address
		/// </summary>
		public Float64RegNode(string name, Namespace nameSpace, long address)
			: this(StringUtilities.UnmanagedStringCall(
				() => GevServerLib.CreateFloat64RegNodeW(EnsureNodeNameOnly(name), nameSpace, address),
				() => GevServerLib.CreateFloat64RegNode(EnsureNodeNameOnly(name), nameSpace, address)
					 ))
		{ }
		/// <summary>
		/// This wraps an existing native handle without creating a new node.
		/// </summary>
		internal Float64RegNode(IntPtr handle)
			: base(handle)
		{ }
		#endregion
	}
}
