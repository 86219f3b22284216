using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Manto;
/// <summary>
/// Represents a Manto classifier for robust pattern matching.
/// </summary>
/// <seealso href="xref:Manto.ManConTool_Backup_Restore_BoundingBox.htm">Class Information, Restore and Backup, Decision Rate, Bounding Box Dialog (ManConTool)</seealso>
/// <seealso href="xref:Manto._MANTONL_BEHAVIOR.htm">High-Level Behavior and Classification Settings (Manto Library)</seealso>
/// <seealso href="xref:Manto.Ch_Manto_Parameters.htm">High-Level Behavior and Classification Settings (ManConTool)</seealso>
/// <seealso href="xref:Manto.Ch_Manto_ErrorsInClassifier.htm">Metrics for Errors in Classifier Response (Manto)</seealso>
/// <seealso href="xref:Manto.Classifiers.html">Introduction to Classifiers (Manto)</seealso>
public class Classifier : INativeHandle, IDisposable
{
	#region Type definitions

	/// <summary>
	/// Describes a single class in a Manto classifier.
	/// </summary>
	/// <seealso href="xref:Properties.SelectedClass_frm.htm">Class Information (ManConTool)</seealso>
	/// <seealso href="xref:CVB_NET.SampleClass.Name.htm">Method SampleClass.Name (in .NET interface documentation)</seealso>
	/// <seealso href="xref:CVB_NET.SampleClass.htm">Class SampleClass (in .NET interface documentation)</seealso>
	[Category("Manto"), Description("Describes a single class in a Manto classifier.")]
	public readonly struct ClassInformation
	{
		#region Construction

		/// <summary>
		/// The name must already exist in the parent, so every instance refers to a live class; the
		/// index is looked up again on each access because it is not stored.
		/// </summary>
		internal ClassInformation(Classifier parent, string name)
		{
			Trace.Assert(parent != null, Properties.Messages.ImplementationError);
			Trace.Assert(parent.ContainsClass(name), Properties.Messages.ImplementationError);

			parent_ = parent;
			name_ = name;
		}

		#endregion Construction

		#region Public properties

		/// <summary>
		/// Numerical index of the class inside the classifier.
		/// </summary>
		/// <remarks>
		/// Classes inside a Manto classifier are numbered sequentially, so the index may change when
		/// obtained from different instances of the <b>Classifier</b> class for the same classifier
		/// file.
		/// </remarks>
		/// <seealso href="xref:Manto.Ch_Manto_Program_Modules_Classifer_Training_ClassOrdering.htm">Class Order in the Classifier (Manto Classifier Creation)</seealso>
		/// <seealso href="xref:CVB_NET.SampleClass.SampleClassCollection.IndexOf.htm">Method SampleClassCollection.IndexOf (in .NET interface documentation)</seealso>
		/// <seealso href="xref:CVB_NET.SampleClass.Index.htm">Property SampleClass.Index (in .NET interface documentation)</seealso>
		/// <seealso href="xref:Manto.manto_mcclassidtoclassindex.htm"><b>MCClassIDToClassIndex</b> (Manto Library)</seealso>
		[Category("Manto"), Description("Numerical index of the class inside the classifier.")]
		public int Index
		{
			get
			{
				if (parent_.IsDisposed)
				{
					throw new ObjectDisposedException(string.Format(
						Properties.Messages.GenericObjectDisposed,
						typeof(Classifier).Name
					));
				}

				// The index is resolved from the name on every call, so it follows the current
				// class order of the parent rather than the order when this struct was created.
				return MantoLib.MCClassIDToClassIndex(
					parent_.Handle,
					name_
				);
			}
		}

		/// <summary>
		/// Name of the class.
		/// </summary>
		/// <seealso href="xref:CVB_NET.SampleClass.Name.htm">Method SampleClass.Name (in .NET interface documentation)</seealso>
		/// <seealso href="xref:Manto.manto_mcclassindextoclassid.htm"><b>MCClassIndexToClassID</b> (Manto Library)</seealso>
		[Category("Manto"), Description("Name of the class.")]
		public string Name
		{
			get
			{
				if (parent_.IsDisposed)
				{
					throw new ObjectDisposedException(string.Format(
						Properties.Messages.GenericObjectDisposed,
						typeof(Classifier).Name
					));
				}

				return name_;
			}
		}

		/// <summary>
		/// Exclusion state of the class.
		/// </summary>
		/// <remarks>
		/// According to Manto algorithms, there is at most one excluded class per classifier.
		/// </remarks>
		/// <seealso href="xref:Manto.Ch_Manto_Basics_Exclusion.htm">Manto's Exclusion Model (Manto Applications &amp; Integration)</seealso>
		/// <seealso href="xref:Manto.manto_manto_mcgetexcludedclass.htm"><b>MCGetExcludedClass</b> (Manto Library)</seealso>
		/// <seealso href="xref:Manto.manto_mcclassidtoclassindex.htm"><b>MCClassIDToClassIndex</b> (Manto Library)</seealso>
		[Category("Manto"), Description("Exclusion state of the class.")]
		public bool IsExcludedClass
		{
			get
			{
				if (parent_.IsDisposed)
				{
					throw new ObjectDisposedException(string.Format(
						Properties.Messages.GenericObjectDisposed,
						typeof(Classifier).Name
					));
				}

				// An excluded index of -1 never equals a valid class index, so a classifier with
				// no excluded class reports false for all classes.
				return Index == parent_.ExcludedClassIndex;
			}
		}

		#endregion Public properties

		#region Fields

		// Name of the class.
		private readonly string name_;

		// Classifier containing the class.
		private readonly Classifier parent_;

		#endregion Fields
	}

	/// <summary>
	/// Represents a collection of classes in a <see cref="T:Classifier" /> object.
	/// </summary>
	/// <seealso href="xref:Manto.Ch_Manto_Program_Modules_Classifer_Training_ClassOrdering.htm">Class Order in the Classifier (Manto Classifier Creation)</seealso>
	/// <seealso href="xref:CVB_NET.SampleClass.SampleClassCollection.htm">Class SampleClassCollection (in .NET interface documentation)</seealso>
	[Category("Manto"), Description("Represents a collection of classes in a Classifier object.")]
	public sealed class ClassInformationCollection : InfoCollection<Classifier, ClassInformation>
	{
		internal ClassInformationCollection(Classifier parent)
			: base(parent)
		{
		}

		protected override int GetCount()
		{
			if (Parent.IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			// The count is read from the native classifier each time and is never cached.
			return MantoLib.GetMCNumClasses(Parent.Handle);
		}

		protected override ClassInformation GetInfo(int index)
		{
			if (Parent.IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}
			// Count is evaluated twice here and in the message; both calls query the native
			// library.
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException(nameof(index), string.Format(
					Properties.Messages.ValueOutOfRange,
					0, index, Count
				));
			}

			return new ClassInformation(
				Parent,
				ClassIndexToClassID(Parent.Handle, index)
			);
		}

		/// <summary>
		/// Gets a <see cref="ClassInformation" /> object representing the class at the specified
		/// index.
		/// </summary>
		/// <value>
		/// The class info at the specified index.
		/// </value>
		/// <param name="index">
		/// Index of the class to return.
		/// </param>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="index" /> is negative or greater
		/// than or equal to <see cref="InfoCollection{T,U}.Count" />.
		/// </exception>
		/// <seealso href="xref:CVB_NET.SampleClass.Index.htm">Property SampleClass.Index (in .NET interface documentation)</seealso>
		/// <seealso href="xref:Manto.manto_mcclassindextoclassid.htm"><b>MCClassIndexToClassID</b> (Manto Library)</seealso>
		[Category("Manto"), Description("Gets the class info at the specified index.")]
		public ClassInformation this[int index]
		{
			get
			{
				return GetInfo(index);
			}
		}

		/// <summary>
		/// Gets a <see cref="ClassInformation" /> object representing the class with the specified
		/// name.
		/// </summary>
		/// <value>
		/// The class info at the specified index.
		/// </value>
		/// <param name="name">
		/// Name of the class to return.
		/// </param>
		/// <exception cref="KeyNotFoundException">
		/// <paramref name="name" /> does not match the name of any of the classes.
		/// </exception>
		/// <seealso href="xref:CVB_NET.SampleClass.Name.htm">Method SampleClass.Name (in .NET interface documentation)</seealso>
		/// <seealso href="xref:Manto.manto_mcclassidtoclassindex.htm"><b>MCClassIDToClassIndex</b> (Manto Library)</seealso>
		[Category("Manto"), Description("Gets the class info for the class with the specified name.")]
		public ClassInformation this[string name]
		{
			get
			{
				if (Parent.IsDisposed)
				{
					throw new ObjectDisposedException(string.Format(
						Properties.Messages.GenericObjectDisposed,
						typeof(Classifier).Name
					));
				}

				// A negative index is the library's signal that no class has this name; it becomes
				// a KeyNotFoundException rather than an out-of-range error.
				int index = MantoLib.MCClassIDToClassIndex(Parent.Handle, name);
				if (index < 0)
				{
					throw new KeyNotFoundException(string.Format(
						Properties.Messages.KeyNotFound,
						name
					));
				}

				return GetInfo(index);
			}
		}
	}

	#endregion Type definitions

	#region Construction

	/// <summary>
	/// Initializes a new instance of the <see cref="Classifier" /> class.
	/// </summary>
	/// <param name="fileName">
	/// Name of the file to load this classifier from.
	/// </param>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="fileName" /> is <see langword="null" />.
	/// </exception>
	/// <exception cref="System.IO.FileNotFoundException">
	/// The specified file does not exist.
	/// </exception>
	/// <exception cref="System.IO.FileLoadException">
	/// The classifier could not be loaded from the specified file.
	/// </exception>
	/// <seealso href="xref:Manto.Classifiers.html">Introduction to Classifiers (Manto)</seealso>
	/// <seealso href="xref:CVB_NET.SampleClass.Name.htm">Method SampleClass.Name (in .NET interface documentation)</seealso>
	/// <seealso href="xref:Manto.manto_mcclassidtoclassindex.htm"><b>MCClassIDToClassIndex</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcclassindextoclassid.htm"><b>MCClassIndexToClassID</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_getmccontrolword.htm"><b>GetMCControlword</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_manto_getmccomment.htm"><b>GetMCComment</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_manto_setmccomment.htm"><b>SetMCComment</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcgetdimensions.htm"><b>MCGetDimensions</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_manto_getmcexcludedclass.htm"><b>GetMCExcludedClass</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_getmcboundarytype.htm"><b>GetMCBoundaryType</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcloadmc.htm"><b>MCLoadMC</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcstoremc.htm"><b>MCStoreMC</b> (Manto Library)</seealso>
	public Classifier(string fileName)
	{
		// Expand environment variables embedded in the specified file name.
		fileName = Environment.ExpandEnvironmentVariables(fileName);

		// Try to load the classifier.
		// NOTE: The pattern matching unit may directly refer to this file without loading it. Thus,
		// we cannot assume after a successful call to MCLoadMC that the file be unloaded again
		// after destruction. It might still be referenced elsewhere.
		MantoLib.LoadMC(fileName, out IntPtr native);
		// A zero handle is the only failure signal from LoadMC, so the cause has to be worked out
		// here.
		if (native == IntPtr.Zero)
		{
			// Evaluation of the cause of the problem is not easy in unmanaged code, because
			// these errors might be either file-not-found or security related. Thus, we do
			// it in managed code.
			try
			{
				// A missing file gives FileNotFoundException; an existing file that fails to load
				// falls through to FileLoadException.
				if (!new FileInfo(fileName).Exists)
				{
					throw new FileNotFoundException(string.Format(
						Properties.Messages.FileNotFound,
						"Manto Classifier", fileName
					), fileName);
				}
			}
			catch (Exception)
			{
				throw;
			}
			throw new FileLoadException(string.Format(
				Properties.Messages.LoadFailure,
				"Manto Classifier", fileName
			), fileName);
		}

		// Remember the name of the file loaded.
		fileName_ = fileName;

		// Import the classifier.
		Init(native);
	}

	#endregion Construction

	#region Internal construction

	internal Classifier(IntPtr handle)
	{
		Init(handle);
	}

	/// <summary>
	/// Both constructors share this path, so a classifier built from a raw handle has an empty
	/// FileName until it is saved.
	/// </summary>
	private void Init(IntPtr handle)
	{
		// A zero handle would make IsDisposed report true at once, so it is rejected here.
		Trace.Assert(handle != IntPtr.Zero, Properties.Messages.ImplementationError);

		// Import the classifier.
		handle_ = new SafeMantoClassifierHandle(handle);

		// Create a dependent class info collection.
		classes_ = new ClassInformationCollection(this);
	}

	#endregion Internal construction

	#region Destruction

	/// <include file="DocInheritanceData.xml" path="//Members[@name='Destruction']/member[@name='Finalizer']/*" />
	~Classifier()
	{
		// The finalizer passes false; ObjectDisposing handlers may still run on the finalizer
		// thread, so they must not touch managed objects that may already be finalized.
		Dispose(false);
	}

	/// <include file="DocInheritanceData.xml" path="//Members[@name='ObjectDisposing']/member[@name='Event']/*" />
	public event NativeHandleEventDelegate? ObjectDisposing;

	/// <include file="DocInheritanceData.xml" path="//Members[@name='Destruction']/member[@name='Dispose(bool)']/*" />
	protected virtual void Dispose(bool disposing)
	{
		// Notify all clients that the object is about to be gone.
		if (ObjectDisposing != null)
		{
			try
			{
				// Exceptions from handlers are swallowed so that one failing subscriber cannot
				// stop the native handle from being released.
				ObjectDisposing(this);
			}
			catch
			{
				// Nothing.
			}
		}

		// Dispose of the unmanaged handle.
		handle_?.Dispose();
	}

	/// <include file="DocInheritanceData.xml" path="//Members[@name='Destruction']/member[@name='Dispose()']/*" />
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	#endregion Destruction

	#region Internal helpers

	/// <summary>
	/// Converts a Manto Library result list into a NET-compatibility level 1 result list.
	/// </summary>
	/// <param name="results">Native handle of the results list to convert.</param>
	/// <returns>The results package represented by the native handle.</returns>
	private SearchResult[]? ConvertSearchResults(IntPtr results)
	{
		// A zero pointer is returned as null, not as an empty array, so callers can tell a missing
		// list from a search with no hits.
		if (results == IntPtr.Zero)
		{
			// If no result list is available, return nothing.
			return null;
		}

		int count = MantoLib.MCSearchResultsCount(results);
		// A negative count from the library gives an empty array instead of an exception from the
		// array constructor.
		var list = new SearchResult[Math.Max(0, count)];
		for (int i = 0; i < count; ++i)
		{
			// NOTE: The Manto-specific results are a proper subset of the NET-level 1 results.
			// Thus, a conversion is very easy.
			MantoLib.MCSearchResultRef(results, i, out Evtetix.Cvb.SearchResult native);
			// The class name is taken from the managed collection by index, which costs one native
			// lookup for each result.
			list[i] = new(Classes[native.ClassIndex].Name, native.ClassIndex, native.Confidence, new(native.X, native.Y));
		}

		// The native list is released only after all entries are copied; releasing it first would
		// leave MCSearchResultRef reading freed memory.
		MantoLib.MCReleaseResults(results);
		return list;
	}

	private int LongestClassNameLength()
	{
		// An empty classifier yields 0, so the search buffer then holds just the terminating
		// character.
		int length = 0;
		foreach (var info in Classes)
		{
			if (info.Name.Length > length)
			{
				length = info.Name.Length;
			}
		}
		return length;
	}

	private static string ClassIndexToClassID(IntPtr handle, int index)
	{
		unsafe
		{
			// NOTE: The scratch pad pointer returned by MCClassIndexToClassID is never NULL and
			// contains a NUL-terminated string. Opposed to many other Manto Library operators, we
			// must never try to release that pointer, since doing so may raise an error. Instead,
			// it'll automatically be released when the classifier is destructed.
			sbyte* text = (sbyte*)MantoLib.MCClassIndexToClassID(handle, index);
			// The text is copied into a managed string right away, because the scratch pad belongs
			// to the classifier and its contents can change on the next call.
			return new string(text);
		}
	}

	#endregion Internal helpers

	#region Public properties

	/// <summary>
	/// Gets the native handle of the classifier.
	/// </summary>
	/// <value>
	/// The value of the native handle.
	/// </value>
	[Browsable(false)]
	public IntPtr Handle
	{
		get
		{
			return handle_.NativeHandle;
		}
	}

	/// <summary>
	/// Gets a value indicating if the classifier has already been disposed.
	/// </summary>
	/// <value>
	/// <see langword="true" /> if disposed, <see langword="false" /> otherwise.
	/// </value>
	/// <seealso href="xref:CVB_NET.IDisposable.Object_Dispose.htm">.NET interface method IDisposable.Object_Dispose (in .NET interface documentation)</seealso>
	/// <seealso href="xref:CVB_NET.ReleaseObject.htm">Method ReleaseObject (in .NET interface documentation)</seealso>
	[Category("Behavior"), Description("Tests if the native handle has already been disposed.")]
	public bool IsDisposed
	{
		get
		{
			// The handle becomes invalid after Dispose, so this is the single test that every
			// member below relies on.
			return handle_.IsInvalid;
		}
	}

	/// <summary>
	/// Name of the file from which this classifier was loaded or to which this classifier was saved
	/// recently.
	/// </summary>
	[Category("Manto"), Description("Name of the file from which this classifer was loaded or to which this classifier was saved recently.")]
	public string FileName
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			return fileName_;
		}
	}

	/// <summary>
	/// Collection of classes in this classifier.
	/// </summary>
	/// <seealso href="xref:Manto.Ch_Manto_Program_Modules_Classifer_Training_ClassOrdering.htm">Class Order in the Classifier (Manto Classifier Creation)</seealso>
	/// <seealso href="xref:CVB_NET.SampleClass.SampleClassCollection.htm">Class SampleClassCollection (in .NET interface documentation)</seealso>
	[Category("Manto"), Description("Collection of classes in this classifier.")]
	public ClassInformationCollection Classes
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			return classes_;
		}
	}

	/// <summary>
	/// Preprocessing code that has been used for generating this Manto classifier.
	/// </summary>
	/// <seealso href="xref:Manto.Ch_Manto_Program_Modules_Classifer_Training_Preprocessing.htm">Preprocessing for Training (Manto Classifier Creation)</seealso>
	/// <seealso href="xref:Manto.manto_mcstoremc.htm"><b>MCStoreMC</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_manto_getmccontrolword.htm"><b>GetMCControlword</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.Ch_Manto_NET_StoringClassifier_Serializing.htm">Exporting and Importing Classifier Files (Manto Applications &amp; Integration)</seealso>
	[Category("Manto"), Description("Preprocessing code that has been used for generating this Manto classifier.")]
	public string PreprocessingCode
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			unsafe
			{
				// NOTE: The control word pointer returned by GetMCControlword is never NULL and
				// contains a NUL-terminated string. Opposed to many other Manto Library operators,
				// we must never try to release that pointer, since doing so may raise an error.
				// Instead, it'll automatically be released when the classifier is destructed.
				sbyte* text = (sbyte*)MantoLib.GetMCControlword(Handle);
				return new string(text);
			}
		}
	}

	/// <summary>
	/// Comment for the classifier.
	/// </summary>
	/// <seealso href="xref:Manto.manto_getmcplattformbuild.htm"><b>GetMCPlattformBuild</b> (Manto Library)</seealso>
	[Category("Manto"), Description("Comment for the classifier.")]
	public string Comment
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			unsafe
			{
				// NOTE: The comment pointer returned by GetMCComment is never NULL and
				// contains a NUL-terminated string. Opposed to many other Manto Library operators,
				// we must never try to release that pointer, since doing so may raise an error.
				// Instead, it'll automatically be released when the classifier is destructed.
				sbyte* text = (sbyte*)MantoLib.GetMCComment(Handle);
				return new string(text);
			}
		}
		set
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			if (value == null)
			{
				// Null is stored as an empty comment, so the getter never returns null.
				MantoLib.SetMCComment(Handle, string.Empty);
			}
			else
			{
				MantoLib.SetMCComment(Handle, value);
			}
		}
	}

	/// <summary>
	/// Size of the classifier's feature window.
	/// </summary>
	/// <seealso href="xref:Manto.manto_mcgetdimensions.htm"><b>MCGetDimensions</b> (Manto Library)</seealso>
	[Category("Manto"), Description("Size of the classifier's feature window.")]
	public Size2D FeatureWindowSize
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			// One native call fills all five outputs; each property keeps only the values it
			// needs.
			MantoLib.GetMCDimensions(
				Handle,
				out int width, out int height, out _, out _, out int _);
			return new Size2D(width, height);
		}
	}

	/// <summary>
	/// Dimension of the classifier's feature window.
	/// </summary>
	/// <seealso href="xref:Manto.manto_mcgetdimensions.htm"><b>MCGetDimensions</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.Ch_Manto_Program_Modules_Classifer_Training.htm">Classifier Creation (Manto Classifier Creation)</seealso>
	[Category("Manto"), Description("Dimension of the classifier's feature window.")]
	public int FeatureWindowDimension
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			MantoLib.GetMCDimensions(
				Handle,
				out int _, out int _, out int _, out int _, out int dimension);
			return dimension;
		}
	}

	/// <summary>
	/// Location of the feature window origin.
	/// </summary>
	/// <seealso href="xref:Manto.manto_mcgetdimensions.htm"><b>MCGetDimensions</b> (Manto Library)</seealso>
	[Category("Manto"), Description("Location of the feature window origin.")]
	public Point2D FeatureWindowOrigin
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			MantoLib.GetMCDimensions(
				Handle,
				out int _, out int _, out int offsetX, out int offsetY, out int _);
			return new Point2D(offsetX, offsetY);
		}
	}

	/// <summary>
	/// Index of the excluded class.
	/// </summary>
	/// <remarks>
	/// According to Manto algorithms, there is at most one excluded class per classifier.
	/// </remarks>
	/// <seealso href="xref:Manto.Ch_Manto_Basics_Exclusion.htm">Manto's Exclusion Model (Manto Applications &amp; Integration)</seealso>
	/// <seealso href="xref:Manto.manto_manto_getmcexcludedclass.htm"><b>GetMCExcludedClass</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcclassidtoclassindex.htm"><b>MCClassIDToClassIndex</b> (Manto Library)</seealso>
	[Category("Manto"), Description("Index of the excluded class.")]
	public int ExcludedClassIndex
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			unsafe
			{
				// NOTE: The ID pointer returned by GetMCExcludedClass is never NULL and contains a
				// NUL-terminated string. Opposed to many other Manto Library operators, we must
				// never try to release that pointer, since doing so may raise an error. Instead, it
				// will automatically be released when the classifier is destructed.
				var excluded = new string((sbyte*)MantoLib.GetMCExcludedClass(Handle));
				// An empty identifier means no excluded class and maps to -1, matching the range
				// the setter accepts.
				return excluded == null || excluded == string.Empty
					? -1
					: MantoLib.MCClassIDToClassIndex(Handle, excluded);
			}
		}
		set
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			// -1 is allowed and clears the exclusion; any other value must be a valid class index.
			if (value < -1 || value >= Classes.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(value), string.Format(
					Properties.Messages.ValueOutOfRange,
					-1, value, Classes.Count
				));
			}

			// The library stores the exclusion by identifier, so the index is turned into a name
			// first, with the empty string meaning none.
			MantoLib.SetMCExcludedClass(Handle, value == -1 ? string.Empty : ClassIndexToClassID(Handle, value));
		}
	}

	/// <summary>
	/// Decision boundary setting that has been used for classifier generation.
	/// </summary>
	/// <remarks>
	/// This information needs to be taken into account when computations are involved that
	/// affect the decision boundary of the classifier, for instance removal of prototype vectors.
	/// </remarks>
	/// <seealso href="xref:Manto.manto_getmcboundarytype.htm"><b>GetMCBoundaryType</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcdecisionrate.htm"><b>MCDecisionRate</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcseparateresults.htm"><b>MCSeparateResults</b> (Manto Library)</seealso>
	[Category("Manto"), Description("Decision boundary setting that has been used for classifier generation.")]
	public DecisionBoundary DecisionBoundary
	{
		get
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(string.Format(
					Properties.Messages.GenericObjectDisposed,
					typeof(Classifier).Name
				));
			}

			// The raw native value is cast without checking; a value outside the enum passes
			// through unchanged.
			return (DecisionBoundary)MantoLib.GetMCBoundaryType(Handle);
		}
	}

	#endregion Public properties

	#region Public methods

	/// <summary>
	/// Saves the classifier to a file.
	/// </summary>
	/// <param name="fileName">
	/// Name of the file to save this classifier to.
	/// </param>
	/// <exception cref="System.ArgumentNullException">
	/// <paramref name="fileName" /> is <see langword="null" />.
	/// </exception>
	/// <exception cref="System.IO.IOException">
	/// The classifier could not be saved to the specified file.
	/// </exception>
	/// <seealso href="xref:Manto.manto_mcstoremc.htm"><b>MCStoreMC</b> (Manto Library)</seealso>
	public void Save(string fileName)
	{
		if (fileName == null)
		{
			throw new ArgumentNullException(nameof(fileName));
		}

		// Only a failed store throws, and fileName_ is updated only after success, so FileName
		// always names a file that was written.
		if (!MantoLib.StoreMC(fileName, Handle))
		{
			throw new IOException(string.Format(
				Properties.Messages.SaveFailure,
				"Manto Classifier", fileName
			));
		}

		// Remember the name of the file saved.
		fileName_ = fileName;
	}

	/// <summary>
	/// Tests whether the classifier contains a certain class.
	/// </summary>
	/// <param name="name">Class identifier of the class of interest.</param>
	/// <returns><see langword="true" /> iff the class is in the classifier.</returns>
	internal bool ContainsClass(string name)
	{
		if (IsDisposed)
		{
			throw new ObjectDisposedException(string.Format(
				Properties.Messages.GenericObjectDisposed,
				typeof(Classifier).Name
			));
		}

		// The upper bound is checked as well, so a stale or out-of-range index from the library
		// also counts as absent.
		int index = MantoLib.MCClassIDToClassIndex(Handle, name);
		if (index < 0 || index >= Classes.Count)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Searches for all classes in an image.
	/// </summary>
	/// <param name="image">
	/// 8-bit image in which to search for pattern.
	/// </param>
	/// <param name="aoi">
	/// Area of interest in the image.
	/// </param>
	/// <param name="useVote">
	/// <see langword="true" /> to use voting, otherwise <see langword="false" />.
	/// </param>
	/// <param name="minConfidence">
	/// Minimum confidence for pattern matching.
	/// </param>
	/// <param name="locality">
	/// Additional locality radius in pixels.
	/// </param>
	/// <param name="granularity">
	/// Step width (difference in x or y direction) of the search grid.
	/// </param>
	/// <returns>
	/// An array of results, an empty array if no result has been found, or <see langword="null" />
	/// if no classifier is loaded.
	/// </returns>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	/// <paramref name="minConfidence" /> is not in the unit interval.
	/// -or-
	/// The area of interest does not intersect with the image.
	/// </exception>
	/// <exception cref="T:System.ArgumentException">
	/// The search could not be conducted due to an unspecified error.
	/// </exception>
	/// <exception cref="T:System.ObjectDisposedException">
	/// The classifier or <paramref name="image" /> have already been disposed.
	/// </exception>
	/// <seealso href="xref:Manto.manto_mcsearchall.htm"><b>MCSearchAll</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcsearchallex.htm"><b>MCSearchAllEx</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcseparateresults.htm"><b>MCSeparateResults</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcsearchresultscount.htm"><b>MCSearchResultsCount</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcclassindextoclassid.htm"><b>MCClassIndexToClassID</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcsearchresultref.htm"><b>MCSearchResultRef</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcreleaseresults.htm"><b>MCReleaseResults</b> (Manto Library)</seealso>
	public SearchResult[] SearchAll(Image image, Rect aoi,
		bool useVote, double minConfidence, int locality, int granularity)
	{
		if (IsDisposed)
		{
			throw new ObjectDisposedException(string.Format(
				Properties.Messages.GenericObjectDisposed,
				typeof(Classifier).Name
			));
		}
		if (image.IsDisposed)
		{
			throw new ObjectDisposedException(string.Format(
				Properties.Messages.GenericObjectDisposed,
				typeof(Image).Name
			));
		}
		// The bounds are inclusive: 0.0 accepts every match and 1.0 accepts only perfect ones.
		if (minConfidence < 0.0 || minConfidence > 1.0)
		{
			throw new ArgumentOutOfRangeException(nameof(minConfidence), string.Format(
				Properties.Messages.ValueOutOfRange,
				0.0, minConfidence, 1.0
			));
		}

		// Ensure that the intersection of the image and the search area is non-empty.
		if (!image.Bounds.IntersectsWith(aoi))
		{
			throw new ArgumentOutOfRangeException(nameof(aoi), string.Format(
				Properties.Messages.OutsideImage,
				"Area of interest", aoi, image.Size
			));
		}

		// Conduct the search on all classes in the entire search area.
		bool success;
		IntPtr results;
		// A negative granularity selects the plain search, which the overload without a
		// granularity uses by passing -1.
		if (granularity < 0)
		{
			// MaxSearch limits the number of raw hits before separation to 65536.
			success = MantoLib.MCSearchAll(
				Handle,
				image.Handle,
				aoi.Left, aoi.Top,
				aoi.Right, aoi.Bottom,
				useVote, false,
				MaxSearch, minConfidence, 0,
				out results
			);
		}
		else
		{
			success = MantoLib.MCSearchAllEx(
				Handle,
				image.Handle,
				aoi.Left, aoi.Top,
				aoi.Right, aoi.Bottom,
				useVote, false,
				MaxSearch, minConfidence, 0,
				granularity,
				out results
			);
		}
		// The native call gives no detail on failure, so every failure is reported as an
		// incompatible search area.
		if (!success)
		{
			throw new ArgumentException(Properties.Messages.IncompatibleSearchArea);
		}

		// Clean up closely surrounding search results.
		MantoLib.MCSeparateResults(results, locality);

		// Convert the result list into a NET level-1 compatible format and return it.
		return ConvertSearchResults(results);
	}

	/// <summary>
	/// Searches for all classes in an image.
	/// </summary>
	/// <param name="image">
	/// 8-bit image in which to search for pattern.
	/// </param>
	/// <param name="aoi">
	/// Area of interest in the image.
	/// </param>
	/// <param name="useVote">
	/// <see langword="true" /> to use voting, otherwise <see langword="false" />.
	/// </param>
	/// <param name="minConfidence">
	/// Minimum confidence for pattern matching.
	/// </param>
	/// <param name="locality">
	/// Additional locality radius in pixels.
	/// </param>
	/// <returns>
	/// An array of results, an empty array if no result has been found, or <see langword="null" />
	/// if no classifier is loaded.
	/// </returns>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	/// <paramref name="minConfidence" /> is not in the unit interval.
	/// -or-
	/// The area of interest does not intersect with the image.
	/// </exception>
	/// <exception cref="T:System.ArgumentException">
	/// The search could not be conducted due to an unspecified error.
	/// </exception>
	/// <exception cref="T:System.ObjectDisposedException">
	/// The classifier or <paramref name="image" /> have already been disposed.
	/// </exception>
	/// <seealso href="xref:Manto.manto_mcsearchall.htm"><b>MCSearchAll</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcseparateresults.htm"><b>MCSeparateResults</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcsearchresultscount.htm"><b>MCSearchResultsCount</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcclassindextoclassid.htm"><b>MCClassIndexToClassID</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcsearchresultref.htm"><b>MCSearchResultRef</b> (Manto Library)</seealso>
	/// <seealso href="xref:Manto.manto_mcreleaseresults.htm"><b>MCReleaseResults</b> (Manto Library)</seealso>
	public SearchResult[] SearchAll(Image image, Rect aoi, bool useVote, double minConfidence, int locality)
	{
		return SearchAll(image, aoi, useVote, minConfidence, locality, -1);
	}

	/// <summary>
	/// Performs pattern search in an image, computes an accumulator image.
	/// </summary>
	/// <param name="image">
	/// 8-bit image in which to search for pattern.
	/// </param>
	/// <param name="aoi">
	/// Area of interest in the image.
	/// </param>
	/// <param name="useVote">
	/// <see langword="true" /> to use voting, otherwise <see langword="false" />.
	/// </param>
	/// <param name="minConfidence">
	/// Minimum confidence for pattern matching.
	/// </param>
	/// <param name="accumulator">
	/// The accumulator image, computed during the search.
	/// </param>
	/// <returns>
	/// The search result; if the minimum confidence is not met, the default result is returned.
	/// </returns>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	/// <paramref name="minConfidence" /> is not in the unit interval.
	/// -or-
	/// The area of interest does not intersect with the image.
	/// </exception>
	/// <exception cref="T:System.ArgumentException">
	/// The search could not be conducted due to an unspecified error.
	/// </exception>
	/// <exception cref="T:System.ObjectDisposedException">
	/// The classifier or <paramref name="image" /> have already been disposed.
	/// </exception>
	/// <seealso href="xref:Manto.manto_mcsearch.htm"><b>MCSearch</b> (Manto Library)</seealso>
	public SearchResult Search(Image image, Rect aoi, bool useVote, double minConfidence, out Image accumulator)
	{
		// The accumulator handle comes from the native search; it is wrapped in an Image for the
		// caller and is not released here.
		var result = Search(image, aoi, useVote, minConfidence, true, out IntPtr handle);
		accumulator = Image.FromHandle(handle);
		return result;
	}

	private SearchResult Search(Image image, Rect aoi,
		bool useVote, double minConfidence, bool createAccumulator, out IntPtr accumulator)
	{
		if (IsDisposed)
		{
			throw new ObjectDisposedException(string.Format(
				Properties.Messages.GenericObjectDisposed,
				typeof(Classifier).Name
			));
		}
		if (image.IsDisposed)
		{
			throw new ObjectDisposedException(string.Format(
				Properties.Messages.GenericObjectDisposed,
				typeof(Image).Name
			));
		}
		if (minConfidence < 0.0 || minConfidence > 1.0)
		{
			throw new ArgumentOutOfRangeException(nameof(minConfidence), string.Format(
				Properties.Messages.ValueOutOfRange,
				0.0, minConfidence, 1.0
			));
		}

		// Ensure that the intersection of the image and the search area is non-empty.
		if (!image.Bounds.IntersectsWith(aoi))
		{
			throw new ArgumentOutOfRangeException(nameof(aoi), string.Format(
				Properties.Messages.OutsideImage,
				"Area of interest", aoi, image.Size
			));
		}

		// Conduct the search.
		var name = new StringBuilder(LongestClassNameLength() + 1);
		if (!MantoLib.MCSearch(
			Handle,
			image.Handle,
			aoi.Left, aoi.Top,
			aoi.Right, aoi.Bottom,
			useVote, false, createAccumulator,
			out double x, out double y, out double confidence, name,
			out accumulator))
		{
			throw new ArgumentException(Properties.Messages.IncompatibleSearchArea);
		}

		// If the resulting confidence is high enough, return it - otherwise default.
		if (confidence >= minConfidence)
		{
			return new SearchResult(
				name.ToString(),
				MantoLib.MCClassIDToClassIndex(Handle, name.ToString()),
				confidence, new Point2Dd(x, y));
		}
		return SearchResult.Empty;
	}

	/// <summary>
	/// Performs pattern search in an image.
	/// </summary>
	/// <param name="image">
	/// 8-bit image in which to search for pattern.
	/// </param>
	/// <param name="aoi">
	/// Area of interest in the image.
	/// </param>
	/// <param name="useVote">
	/// <see langword="true" /> to use voting, otherwise <see langword="false" />.
	/// </param>
	/// <param name="minConfidence">
	/// Minimum confidence for pattern matching.
	/// </param>
	/// <returns>
	/// The search result; if the minimum confidence is not met, the default result is returned.
	/// </returns>
	/// <exception cref="T:System.ArgumentOutOfRangeException">
	/// <paramref name="minConfidence" /> is not in the unit interval.
	/// -or-
	/// The area of interest does not intersect with the image.
	/// </exception>
	/// <exception cref="T:System.ArgumentException">
	/// The search could not be conducted due to an unspecified error.
	/// </exception>
	/// <exception cref="T:System.ObjectDisposedException">
	/// The classifier or <paramref name="image" /> have already been disposed.
	/// </exception>
	/// <seealso href="xref:Manto.manto_mcsearch.htm"><b>MCSearch</b> (Manto Library)</seealso>
	public SearchResult Search(Image image, Rect aoi, bool useVote, double minConfidence)
	{
		// No accumulator is requested, and the zero pointer that comes back is discarded.
		return Search(
			image, aoi,
			useVote, minConfidence, false,
			out IntPtr _);
	}

	#endregion Public methods

	#region Fields

	/// <summary>
	/// This is the hit limit passed to both search-all calls.
	/// </summary>
	private const int MaxSearch = 65536;

	// Handle to the underlying native classifier.
	private SafeMantoClassifierHandle? handle_;

	// Cached name of the file from which this classifier was loaded or to which it has been saved
	// recently.
	private string fileName_ = string.Empty;

	// Information about classes in this classifier.
	private ClassInformationCollection? classes_;

	#endregion Fields
}
