/*
 * Wraps a native Minos classifier as a disposable object that can be loaded from a file or byte
 * buffer, saved, transformed, and used to search for models or read character tokens in an image
 * plane. Every constructor ends in Init, which wraps the native handle in a
 * SafeMinosClassifierHandle and caches the creation date and extent. Other settings are read and
 * written live through MinosLib using Handle. Most public members check IsDisposed first, and
 * image operations also check the plane's parent image. Text crosses the native boundary through
 * StringUtilities.UnmanagedStringCall, which is given a Unicode and an ANSI variant.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;

using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Minos.Properties;
using System.ComponentModel;

using Evtetix.Cvb.Collections.Generic;

namespace Evtetix.Cvb.Minos
{
	public class Classifier : INativeHandle, IDisposable
	{
		// Default Parameters.
		private const int MaxSearch = 32767;

		/// <summary>
		/// Owns the native classifier: releasing this SafeHandle frees it, and IsDisposed reads its
		/// invalid state.
		/// </summary>
		private SafeMinosClassifierHandle handle_;
		/// <summary>
		/// Created once in Init and bound to this instance; it fetches model data from the native
		/// handle on demand instead of holding a copy.
		/// </summary>
		private ModelInformationCollection models_;
		/// <summary>
		/// Cached in Init from the native extent and not refreshed later, so Extent returns the
		/// values read at construction.
		/// </summary>
		private Rect clfExtent_;
		/// <summary>
		/// Parsed once in Init from the native date string, falling back to the time of loading
		/// when parsing fails.
		/// </summary>
		private DateTime creationDate_;
		/// <summary>
		/// Stays empty for classifiers built from memory or a raw handle; set by the file
		/// constructor and by a successful Save.
		/// </summary>
		private string fileName_ = String.Empty;

		/// <summary>
		/// Wraps a handle already produced by native code, such as the result of Transform; the new
		/// instance takes ownership and releases it on disposal.
		/// </summary>
		internal Classifier(IntPtr handle)
		{
			Init(handle);
		}

		public Classifier(string fileName)
		{
			// Environment variables are expanded first, so a path like %TEMP%\model.clf is
			// resolved before it reaches native code and is stored in FileName in expanded form.
			fileName = Environment.ExpandEnvironmentVariables(fileName);
			IntPtr handle = IntPtr.Zero;

			// Only the handle written by the native loader decides success; the boolean the helper
			// returns is discarded.
			StringUtilities.UnmanagedStringCall<bool>(
				() => MinosLib.LoadCLFFileW(fileName, out handle),
				() => MinosLib.LoadCLFFile(fileName, out handle)
				);

			// A zero handle means the load failed; the file's existence is then checked so a
			// missing file gives FileNotFoundException and any other failure gives
			// FileLoadException. Exceptions from FileInfo itself, for example on a malformed path,
			// propagate unchanged.
			if (handle == IntPtr.Zero)
			{
				try
				{
					FileInfo info = new FileInfo(fileName);

					if (!info.Exists)
					{
						throw new FileNotFoundException(String.Format(Properties.Messages.FileNotFound, "Minos Classifier", fileName), fileName);
					}
				}
				catch (Exception)
				{
					throw;
				}

				throw new FileLoadException(String.Format(Properties.Messages.LoadFailure, "Minos Classifier", fileName), fileName);
			}

			fileName_ = fileName;
			Init(handle);
		}

		/// <summary>
		/// Deserializes the whole array by delegating to the offset and size constructor with
		/// offset 0.
		/// </summary>
		public Classifier(byte[] buffer)
			: this(buffer, 0, buffer.Length)
		{
		}

		public unsafe Classifier(byte[] buffer, int offset, int size)
		{
			if (buffer == null)
			{
                throw new ArgumentNullException("buffer");
			}

			if (offset < 0)
			{
				throw new ArgumentException(String.Format(Properties.Messages.UnsupportedValue, offset, ">= 0"), "offset");
			}

			if (size < 0)
			{
				throw new ArgumentException(String.Format(Properties.Messages.UnsupportedValue, size, ">= 0"), "size");
			}

			// The slice must lie inside the array: with a 10-byte buffer, offset 4 and size 7 give
			// 11 > 10 and throw, while offset 4 and size 6 end exactly at the last byte and pass.
			if (offset + size > buffer.Length)
			{
				throw new ArgumentOutOfRangeException("offset + size", String.Format(Properties.Messages.UnsupportedValue, size + offset, "< " + buffer.Length));
			}

			IntPtr handle;
			bool result;
			// Pinning keeps the garbage collector from moving the array while native code reads
			// size bytes starting at offset.
			fixed (byte* rawBuffer = &buffer[offset])
			{
				result = MinosLib.MemoryToCLF((IntPtr)rawBuffer, (IntPtr)size, out handle);
			}
			// Both the returned flag and the handle must signal success before the handle is
			// wrapped.
			if (!result || handle == IntPtr.Zero)
			{
				throw new InvalidDataException(String.Format(Properties.Messages.DeserializationFailure, "Minos Classifier"));
			}

			Init(handle);
		}

		/// <summary>
		/// Shared by all constructors: validates and wraps the handle, then reads metadata through
		/// Handle, so handle_ must be assigned before the creation date and extent calls below.
		/// </summary>
		private void Init(IntPtr handle)
		{
			MinosNativeCall.EnsureValidHandle(handle);
			handle_ = new SafeMinosClassifierHandle(handle);
			models_ = new ModelInformationCollection(this);

			// The creation date comes back as a native string; a null pointer becomes an empty
			// string, which then fails to parse.
			string creationDate = StringUtilities.UnmanagedStringCall<string>(
				() =>
				{
					IntPtr pstr = MinosLib.CLFCreationDateW(Handle);
 
					if (!((pstr != IntPtr.Zero)))
					{
						return String.Empty;
					}

					return Marshal.PtrToStringUni(pstr);
				},
				() =>
				{
					IntPtr pstr = MinosLib.CLFCreationDate(Handle);
 
					if (!((pstr != IntPtr.Zero)))
					{
						return String.Empty;
					}

					return Marshal.PtrToStringAnsi(pstr);
				});

			try
			{
				// Parsed with British culture conventions, so the day precedes the month; an empty
				// or unparsable string throws into the catch, which records the current time
				// instead.
				creationDate_ = Convert.ToDateTime(creationDate, new CultureInfo("en-GB"));
			}
			catch (Exception)
			{
                creationDate_ = DateTime.Now;
			}

			int inX, inY, inWidth, inHeight;
			// The native extent is an origin plus a size and is turned into inclusive corners: x
			// -5, y -3, width 10, height 6 gives a Rect from (-5, -3) to (4, 2).
			MinosLib.GetCLFExtent(Handle, out inX, out inY, out inWidth, out inHeight);
			clfExtent_ = new Rect(inX, inY, inX + inWidth - 1, inY + inHeight - 1);
		}

		/// <summary>
		/// Runs only if Dispose was never called; it releases the native handle but does not raise
		/// ObjectDisposing.
		/// </summary>
		~Classifier()
		{
			Dispose(false);
		}

		/// <summary>
		/// The explicit path and the finalizer path both dispose the SafeHandle; the null check
		/// covers an instance whose constructor threw before Init assigned it.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (handle_ != null)
				handle_.Dispose();
		}

		public event NativeHandleEventDelegate ObjectDisposing;

		/// <summary>
		/// Listeners are notified before the handle is released, so they can still use it; any
		/// exception they throw is swallowed so the release still happens.
		/// </summary>
		public void Dispose()
		{
			if (ObjectDisposing != null)
			{
				try
				{
					ObjectDisposing(this);
				}
				catch
				{
				}
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IntPtr Handle
		{
			// Unlike most members this does not check IsDisposed; every native call in the class
			// obtains the handle through this property.
			get { return handle_.NativeHandle; }
		}

		#region Data Properties
		[Category("Minos")]
		[Description("Name of the file from which this classifier was loaded or to which this classifier was last saved.")]
		public string FileName
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				return fileName_;
			}
		}

		[Category("Minos")]
		[Description("Models in the classifier.")]
		public ModelInformationCollection Models
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
				return models_;
			}
		}

		#endregion

		#region Attributes
		[Category("Behavior")]
		[Description("Tests if the native handle has already been disposed.")]
		public bool IsDisposed
		{
			// Derived from the wrapped SafeHandle instead of a separate flag, so it turns true
			// once the handle has been released.
			get { return handle_.IsInvalid; }
		}

		[Category("Minos")]
		[Description("True if the classifier has been created with a 16 bit version of Minos, false otherwise.")]
		public bool IsMinos16BitClassifier
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				// Queried from the native classifier on each access, not cached.
				return MinosLib.IsOldCLF(Handle);
			}
		}

		[Category("Minos")]
		[Description("Trigger value for the contrast of features to be taken into account.")]
		public int ContrastTrigger
		{ 
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				int outTrigger;
				MinosLib.GetCLFTrigger(Handle, out outTrigger);
				return outTrigger;
			}

			set
			{ 
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				// No range is checked here; the native library decides which trigger values are
				// valid, and a rejected value surfaces as an ArgumentException without a message.
				if (!(MinosLib.SetCLFTrigger(Handle, value)))
				{
					throw new ArgumentException();
				}
			}
		}

		[Category("Minos")]
		[Description("Threshold for search operations with normalized quality feedback.")]
		public double Threshold
		{ 
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				double outThreshold = 0.0;
				MinosLib.GetCLFThreshold(Handle, out outThreshold);
				return outThreshold;
			}

			set
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				// The bound is inclusive at both ends, so 0.0 and 1.0 are accepted and 1.0001
				// throws before any native call.
				if (value < 0.0 || value > 1.0)
				{
					throw new ArgumentOutOfRangeException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.ValueOutOfRange, 0.0, "Threshold", 1.0));
				}

				MinosNativeCall.EnsureSuccess(MinosLib.SetCLFThreshold(Handle, value));
			}
		}

		[Category("Minos")]
		[Description("Selects the type of quality feedback from the classifer.")]
		public Minos.QualityFeedback QualityMeasure
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				int outQualityType;
				MinosLib.GetCLFQualityType(Handle, out outQualityType);
				// The native integer is cast directly, so a value not defined in QualityFeedback
				// comes back as an undefined enum value and not as an error.
				return (Minos.QualityFeedback)outQualityType;
			}

			set
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				MinosNativeCall.EnsureSuccess(MinosLib.SetCLFQualityType(Handle, (int)value));
			}
		}

		[Category("Minos")]
		[Description("Extent of the classes in the classifier relative to the anchor point.")]
		public Rect Extent
		{ 
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				// Returns the value cached in Init, not a fresh native query.
				return clfExtent_;
			}
		}
		#endregion

		#region Information from the 'Teacher'
		[Category("Minos")]
		[Description("Name of the training set from which this classifier was generated.")]
		public string TrainingSetName
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				// Re-read from the native classifier on each access; a null pointer yields an
				// empty string.
				return StringUtilities.UnmanagedStringCall<string>(
					() =>
					{
						IntPtr pstr = MinosLib.CLFMTSNameW(Handle);
 
						if (!((pstr != IntPtr.Zero)))
						{
							return String.Empty;
						}

						return Marshal.PtrToStringUni(pstr);
					},
					() =>
					{
						IntPtr pstr = MinosLib.CLFMTSName(Handle);
 
						if (!((pstr != IntPtr.Zero)))
						{
							return String.Empty;
						}

						return Marshal.PtrToStringAnsi(pstr);
					});
			}
		}

		[Category("Minos")]
		[Description("Creation date of the classifier.")]
		public DateTime CreationDate
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				return creationDate_;
			}
		}

		[Category("Minos")]
		[Description("Set of parameters that has been used during classifier generation.")]
		public LearnParameters LearnParameters
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				// The native call fills an integer array; only the first six entries are read, by
				// position, and the other slots are ignored.
				int[] ips = new int[100];
				MinosLib.GetCLFLCS(Handle, ips);

				return new LearnParameters(
					new LearnControlData
					{
						IndifferenceRadius = ips[0],
						NegativesDensity = ips[1],
						ContrastTrigger = ips[2],
						EnsembleSize = ips[3],
						Polydromy = ips[4],
						MinPairFeatures = ips[5]
					});
			}
		}
		#endregion

		#region Utility Properties
		[Category("Minos")]
		[Description("Comment string of the classifier.")]
		public string Comment
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				return StringUtilities.UnmanagedStringCall<string>(
					() =>
					{
						IntPtr pstr = MinosLib.CLFCommentW(Handle);
 
						if (!((pstr != IntPtr.Zero)))
						{
							return String.Empty;
						}

						return Marshal.PtrToStringUni(pstr);
					},
					() =>
					{
						IntPtr pstr = MinosLib.CLFComment(Handle);
 
						if (!((pstr != IntPtr.Zero)))
						{
							return String.Empty;
						}

						return Marshal.PtrToStringAnsi(pstr);
					});
			}
			set
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}
 
				// A null value is stored as an empty comment; a native failure becomes an
				// exception through EnsureSuccess.
				MinosNativeCall.EnsureSuccess(StringUtilities.UnmanagedStringCall<bool>(
					() => MinosLib.SetCLFCommentW(Handle, value ?? String.Empty),
					() => MinosLib.SetCLFComment(Handle, value ?? String.Empty)
					));
			}
		}

		#endregion

		/// <summary>
		/// Writes through native code, then checks the result on disk; FileName changes only once
		/// that check passes. Unlike the file constructor, the path is used without expanding
		/// environment variables.
		/// </summary>
		public void Save(string fileName)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}
 
			if (fileName == null)
			{
				throw new ArgumentNullException("fileName");
			}

			bool saveSuccess = StringUtilities.UnmanagedStringCall<bool>(
				() => MinosLib.WriteCLFFileW(Handle, fileName),
				() => MinosLib.WriteCLFFile(Handle, fileName)
				);

			// Created after the native write so that Exists and Length describe the file as
			// written.
			FileInfo info = new FileInfo(fileName);

			// The save counts as failed if the file is absent or its length differs from the
			// native serialized size, for example 1024 bytes on disk against a reported 2048.
			if (!info.Exists)
			{
				saveSuccess = false;
			}
			else if (info.Length != MinosLib.GetCLFSize(Handle).ToInt64())
			{
				saveSuccess = false;
			}
            
			if (!((saveSuccess)))
			{
				// Whatever is at the path is deleted before throwing, including a file that was
				// already there when the native write itself failed.
				if ((info.Exists))
				{
					info.Delete();
				}

				throw new IOException(String.Format(Properties.Messages.SaveFailure, "Minos Classifier", fileName));
			}

			fileName_ = fileName;
		}

		/// <summary>
		/// Serializes into a managed array sized by the native size query; that size passes through
		/// EnsurePositiveSize before allocation.
		/// </summary>
		private unsafe byte[] ToBuffer()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			long size = (long)MinosLib.GetCLFSize(Handle);
            size = MinosNativeCall.EnsurePositiveSize(size, "Minos classifier");

			byte[] probeBuffer = new byte[size];
			bool result;
			// Pinning the first element keeps the array fixed while native code writes size bytes
			// into it.
			fixed (byte* rawBuffer = &probeBuffer[0])
			{
				result = MinosLib.CLFToMemory(Handle, (IntPtr)rawBuffer, new IntPtr(size));
			}
			if (!result)
			{
				throw new InvalidDataException(String.Format(Properties.Messages.SerializationFailure, "Minos Classifier"));
			}

			return probeBuffer;
		}

		#region Manipulation
		/// <summary>
		/// Returns a new, independent Classifier that owns the handle the native transform
		/// produced; the caller must dispose it separately from this one.
		/// </summary>
		public Classifier Transform(Matrix2D transformation)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			// A singular matrix, with determinant 0, is rejected before it reaches native code.
			if (transformation.Det == 0)
			{
				throw new DivideByZeroException();
			}

			IntPtr transformedClf;
			MinosNativeCall.EnsureSuccess(MinosLib.CLFTransform(Handle, transformation, out transformedClf));

			return new Classifier(transformedClf);
		}

		/// <summary>
		/// Like Transform, this produces a new Classifier and does not change this one; it performs
		/// no disposed check of its own.
		/// </summary>
		private Classifier SetGlobalAdvanceVector(Point2D advance)
		{
			IntPtr advanceClf;
			MinosNativeCall.EnsureSuccess(MinosLib.CLFSetGlobalAdvance(Handle, advance.X, advance.Y, out advanceClf));

			return new Classifier(advanceClf);
		}
		#endregion

		#region OCR
		/// <summary>
		/// Reads one token of characters. The recognized text is returned, and startOrStop receives
		/// the name, quality, position and advance that the native call reported.
		/// </summary>
		public unsafe string Read(
			ImagePlane plane,
			Minos.ReadMode mode,
			Area2D startAOI,
			double density,
			Area2D ocrAOI,
			out SearchResult startOrStop)
		{
			if (plane.Parent == null)
			{
				throw new ArgumentNullException("img",
					String.Format(Evtetix.Cvb.Minos.Properties.Messages.NullReference, typeof(Image).Name));
			}

			// density must lie in [0, 1]; it is sent as (int)(density * 1000.0), so 0.25 becomes
			// 250 and 1.0 becomes 1000, with fractions of a thousandth truncated.
			if ((density < 0.0) || (density > 1.0))
			{
				throw new ArgumentOutOfRangeException("density",
					String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));
			}

			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			if (plane.Parent.IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Image).Name));
			}

			bool success = false;
 
			double quality = 0.0;
			double xPos = 0.0;
			double yPos = 0.0;
			double dX = 0.0;
			double dY = 0.0;
			IntPtr pstr = IntPtr.Zero;
 
			int charCount = 0;
			// The capacity of MaxSearch + 1, that is 32768, sets the size of the buffer that
			// native code writes the token into.
			StringBuilder token = new StringBuilder(MaxSearch + 1);

			// A mode outside these two cases leaves success false, and that value goes to
			// EnsureSuccess.
			switch (mode)
			{
				case ReadMode.ReturnFirstPosition:
					{
						success = StringUtilities.UnmanagedStringCall<bool>(
							() => MinosLib.ReadTokenFirstW(Handle, plane.Parent.Handle, plane.Plane,
								(int)(density * 1000.0), startAOI,
								ocrAOI, MaxSearch, out quality, out xPos, out yPos, out dX, out dY,
								out pstr, out charCount,token),
							() => MinosLib.ReadTokenFirst(Handle, plane.Parent.Handle, plane.Plane,
								(int)(density * 1000.0), startAOI,
								ocrAOI, MaxSearch, out quality, out xPos, out yPos, out dX, out dY,
								out pstr, out charCount, token)
							);
					}
					break;
 
				case ReadMode.ReturnLastPosition:
					{
						success = StringUtilities.UnmanagedStringCall<bool>(
							() => MinosLib.ReadTokenW(Handle, plane.Parent.Handle, plane.Plane,
								(int)(density * 1000.0), startAOI,
								ocrAOI, MaxSearch, out quality, out xPos, out yPos, out dX, out dY,
								out pstr, out charCount, token),
							() => MinosLib.ReadToken(Handle, plane.Parent.Handle, plane.Plane,
								(int)(density * 1000.0), startAOI,
								ocrAOI, MaxSearch, out quality, out xPos, out yPos, out dX, out dY,
								out pstr, out charCount, token)
							);
					}
					break;
			}

			MinosNativeCall.EnsureSuccess(success);

			// The name pointer is read through char* as a null-terminated UTF-16 string.
			startOrStop = new SearchResult(
				new String((char*)(void*)pstr), quality,
				new Point2Dd(xPos, yPos),
				new Point2Dd(dX, dY));

			return token.ToString();
		}

		/// <summary>
		/// Reads every character in the area as a separate result; converting the native list into
		/// an array is left to SearchResult.CreateResultListFromNativeResults.
		/// </summary>
		public SearchResult[] Read(
			ImagePlane plane,
			Area2D startAOI,
			double density,
			Area2D ocrAOI)
		{
			if (plane.Parent == null)
			{
				throw new ArgumentNullException("plane.Parent",
					String.Format(Evtetix.Cvb.Minos.Properties.Messages.NullReference, typeof(Image).Name));
			}

			if ((density < 0.0) || (density > 1.0))
			{
				throw new ArgumentOutOfRangeException("density",
					String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));
			}

			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			if (plane.Parent.IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Image).Name));
			}
 
			IntPtr resultList;
			MinosLib.ReadCharacterList(Handle, plane.Parent.Handle, plane.Plane, (int)(density * 1000.0),
				startAOI, ocrAOI, MaxSearch, out resultList);

			return SearchResult.CreateResultListFromNativeResults(ref resultList, true);
		}
		#endregion

		#region Search Model
		/// <summary>
		/// The mode picks the native routine: first match, best match, or best match at subpixel
		/// precision. A mode outside these three leaves success false and ends in the exception
		/// below.
		/// </summary>
		public unsafe SearchResult Search(ImagePlane plane, Minos.SearchMode mode, Area2D aoi, double density)
		{
			if (plane.Parent == null)
			{
				throw new ArgumentNullException("img",
					String.Format(Evtetix.Cvb.Minos.Properties.Messages.NullReference, typeof(Image).Name));
			}

			if ((density < 0.0) || (density > 1.0))
			{
				throw new ArgumentOutOfRangeException("density",
					String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));
			}

			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			if (plane.Parent.IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Image).Name));
			}
 
			double x = 0.0;
			double y = 0.0;
			double dx = 0.0;
			double dy = 0.0;
			double quality = 0.0;
			IntPtr pstr = IntPtr.Zero;
 
			bool success = false;
 
			switch (mode)
			{
				case SearchMode.FindFirst:
					success = MinosLib.SearchFirst(Handle, plane.Parent.Handle, plane.Plane,
						(int)(density * 1000.0), aoi, out quality, out x, out y, out dx, out dy, out pstr);
					break;

				case SearchMode.FindBest:
					success = MinosLib.SearchOptimum(Handle, plane.Parent.Handle, plane.Plane,
						(int)(density * 1000.0), aoi, out quality, out x, out y, out dx, out dy, out pstr);
					break;

				case SearchMode.FindBestSubPixel:
					success = MinosLib.SubpixelOptimum(Handle, plane.Parent.Handle, plane.Plane,
						(int)(density * 1000.0), aoi, out quality, out x, out y, out dx, out dy, out pstr);
					break;
			}

			if (!success)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			// A null name pointer becomes an empty string; otherwise the pointer is read as a
			// null-terminated UTF-16 string.
			string name = pstr != IntPtr.Zero ? new String((char*)pstr.ToPointer()) : String.Empty;
			return new SearchResult(name, quality, new Point2Dd(x, y), new Point2Dd(dx, dy));
		}

		/// <summary>
		/// Searches the whole image by using its bounds as the AOI.
		/// </summary>
		public SearchResult Search(ImagePlane plane, Minos.SearchMode mode, double density)
		{
			return Search(plane, mode, new Area2D(plane.Parent.Bounds), density);
		}

		/// <summary>
		/// Uses full density, 1.0, which reaches native code as 1000.
		/// </summary>
		public SearchResult Search(ImagePlane plane, Minos.SearchMode mode)
		{
			return Search(plane, mode, 1.0);
		}

		public SearchResult[] SearchAll(ImagePlane plane, Area2D aoi, double density, int locality)
		{
			if (plane.Parent == null)
			{
				throw new ArgumentNullException("plane.Parent",
					String.Format(Evtetix.Cvb.Minos.Properties.Messages.NullReference, typeof(Image).Name));
			}

			if ((density < 0.0) || (density > 1.0))
			{
				throw new ArgumentOutOfRangeException("density",
					String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));
			}

			// Zero is accepted; only a negative locality is rejected.
			if ((locality < 0))
			{
				throw new ArgumentOutOfRangeException("locality",
					String.Format(Properties.Messages.UnsupportedValue, locality, ">= 0"));
			}

			if (IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
			}

			if (plane.Parent.IsDisposed)
			{
				throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Image).Name));
			}

			IntPtr resultList;
			MinosLib.SearchAll(Handle, plane.Parent.Handle, plane.Plane, (int)(density * 1000.0),
				aoi, locality, MaxSearch, out resultList);

			return SearchResult.CreateResultListFromNativeResults(ref resultList, true);
		}

		/// <summary>
		/// Covers the whole image, like the single-result Search overload.
		/// </summary>
		public SearchResult[] SearchAll(ImagePlane plane, double density, int locality)
		{
			return SearchAll(plane, new Area2D(plane.Parent.Bounds), density, locality);
		}

		public SearchResult[] SearchAll(ImagePlane plane, int locality)
		{
			return SearchAll(plane, 1.0, locality);
		}
        #endregion

		#region Model Info
		/// <summary>
		/// A value type, so every instance read from Models is a detached copy; changing Name or
		/// AdvanceVector has no effect on the classifier until the copy is assigned back through
		/// the collection's indexer.
		/// </summary>
		public struct ModelInformation
		{
			private string name_;

			/// <summary>
			/// A null name is normalized to an empty string, matching the Name setter.
			/// </summary>
			public ModelInformation(string name, Point2D advanceVector)
			{
				this = new ModelInformation();
                if (name == null)
                {
                    this.name_ = string.Empty;
                }
                else
                {
                    this.name_ = name;
                }
				this.AdvanceVector = advanceVector;
			}
 
			/// <summary>
			/// Fetches the name and advance of model index from the native classifier; the name is
			/// decoded through the same Unicode-or-ANSI helper that is used for the native call.
			/// </summary>
			internal ModelInformation(Classifier parent, int index)
			{
				this = new ModelInformation();
				IntPtr tplStr = default(IntPtr);
				int advX = 0;
				int advY = 0;
				MinosNativeCall.EnsureSuccess(StringUtilities.UnmanagedStringCall<bool>(
					() =>  MinosLib.GetCLFModelDataW(parent.Handle, index, out tplStr,
						out advX,out advY), 
					() => MinosLib.GetCLFModelData(parent.Handle, index, out tplStr,
						out advX, out advY)
					)); 

				if (tplStr == IntPtr.Zero)
				{
					this.name_ = string.Empty;
				}
				else
				{
					this.name_ = StringUtilities.UnmanagedStringCall<string>(
						() => Marshal.PtrToStringUni(tplStr),
						() => Marshal.PtrToStringAnsi(tplStr)
						);
				} 
				this.AdvanceVector = new Point2D(advX, advY);
			}
 
			public string Name
			{
				get
				{
					// Covers a default-constructed struct, whose field is null, so Name never
					// returns null.
					if (this.name_ == null)
					{
						return String.Empty;
					}

					return this.name_;
				}
				set
				{
                    if (value == null)
                    {
                        this.name_ = string.Empty;
                    }
                    else
                    {
						this.name_ = value;
                    }
				}
			}

			public Point2D AdvanceVector
			{ 
				get;
				set;
			}

			#region Object Overrides
			public override string ToString()
			{
				return String.Format("[Model Name: {0}, Advance Vector {1}]", Name, AdvanceVector);
			}

			/// <summary>
			/// Equality compares Name with ordinal string comparison and then AdvanceVector,
			/// through the operators below.
			/// </summary>
			public override bool Equals(object obj)
			{
                if (!(obj is ModelInformation))
                {
                    return false;
                }
                return (this == ((ModelInformation)obj));
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
			#endregion
 
			#region Comparison Operators
			/// <summary>
			/// Reports a difference as soon as one field differs: the name is compared first, then
			/// the advance vector. Two default instances are equal because both names read as
			/// empty.
			/// </summary>
			public static bool operator !=(ModelInformation lhs, ModelInformation rhs)
			{
				if (lhs.Name != rhs.Name)
				{
					return true;
				}
 
				else if (lhs.AdvanceVector != rhs.AdvanceVector)
				{
					return true;
				}
 
				return false;
			}

			public static bool operator ==(ModelInformation lhs, ModelInformation rhs)
			{
				return !(lhs != rhs);
			}
			#endregion
		}

		/// <summary>
		/// A live view of the classifier's models: the count and the entries are queried from the
		/// native handle on each access, so nothing is cached here.
		/// </summary>
		public sealed class ModelInformationCollection : InfoCollection<Classifier, ModelInformation>
		{
			internal ModelInformationCollection(Classifier parent) : base(parent)
			{
			}

			protected override int GetCount()
			{
				if (Parent.IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				return MinosLib.NumCLFModels(Parent.Handle);
			}

			protected override ModelInformation GetInfo(int index)
			{
				if (Parent.IsDisposed)
				{
					throw new ObjectDisposedException(String.Format(Evtetix.Cvb.Minos.Properties.Messages.GenericObjectDisposed, typeof(Classifier).Name));
				}

				// Valid indices run from 0 to Count - 1, so with three models index 3 throws.
				if (index < 0 || index >= Count)
				{
					throw new ArgumentOutOfRangeException("index",
						String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));
				}


				return new ModelInformation(Parent, index);
			}

			public new ModelInformation this[int index]
			{
				get
				{
					return GetInfo(index);
				}
 
				// The current entry is read first, which also validates the index. Assigning an
				// equal value, such as one read back unchanged, skips the native write; otherwise
				// the name and advance vector are written to that model index.
				set
				{
					ModelInformation info = GetInfo(index);
 
					if (value == info)
					{
						return;
					}
					MinosNativeCall.EnsureSuccess(StringUtilities.UnmanagedStringCall<bool>(
						() => MinosLib.SetCLFModelDataW(Parent.Handle, index, value.Name,
							value.AdvanceVector.X, value.AdvanceVector.Y),
						() => MinosLib.SetCLFModelData(Parent.Handle, index, value.Name,
							value.AdvanceVector.X, value.AdvanceVector.Y)
						));
				}
			}
		}
		#endregion
	}
}
