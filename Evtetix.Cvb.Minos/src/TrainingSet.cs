using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Evtetix.Cvb.Collections.Generic;
using Evtetix.Cvb.Runtime.InteropServices;
using SharpImg = Evtetix.Cvb.Image;

namespace Evtetix.Cvb.Minos
{
   /// <summary>
   /// Minos training set.
   /// </summary>
   public class TrainingSet : INativeHandle, IDisposable
   {
      // Consts and statics
      private const double ExpectationRadiusDefault = 3.0;
      /// <summary>
      /// Used only by the parameterless constructor for a new, empty training set.
      /// </summary>
      private const double CorrelationThresholdDefault = 0.6;

      // Fields
      private SafeMinosTrainingSetHandle handle_;
      /// <summary>
      /// Stays empty until the set is loaded from a file or saved to one.
      /// </summary>
      private string fileName_ = string.Empty;

      /// <summary>
      /// Created in Init, after the handle is set. They are never reassigned afterwards.
      /// </summary>
      private InstanceInfoCollection instances_;
      private ImageInfoCollection images_;
      private ModelInfoCollection models_;

      /// <summary>
      /// Constructs a minos training set.
      /// </summary>
      public TrainingSet()
      {
         // A null handle from the native creator is reported as OutOfMemoryException.
         IntPtr handle = MinosLib.CreateMTS(ExpectationRadiusDefault, CorrelationThresholdDefault);
         if (handle == IntPtr.Zero)
            throw new OutOfMemoryException();
         Init(handle);
      }

      /// <summary>
      /// Constructs a training set from a file.
      /// </summary>
      /// <param name="fileName">Name of the file to use.</param>
      public TrainingSet(string fileName)
      {
         // Environment variables are expanded before loading, so FileName and the exception
         // messages hold the expanded path. For example "%TEMP%\a.mts" is stored with the actual
         // folder in place of %TEMP%.
         fileName = Environment.ExpandEnvironmentVariables(fileName);

         IntPtr handle = IntPtr.Zero;
         // Both a wide-character and an ANSI entry point are supplied. The handle stays
         // IntPtr.Zero if the load fails.
         StringUtilities.UnmanagedStringCall(
            () => MinosLib.LoadMTSFileW(fileName, out handle),
            () => MinosLib.LoadMTSFile(fileName, out handle)
            );

         if (handle == IntPtr.Zero)
         {
            try
            {
               // FileInfo.Exists is also false when the path names a directory or cannot be
               // accessed, so those cases are reported as not found as well. An invalid path makes
               // the FileInfo constructor throw, and that exception propagates.
               if (!new FileInfo(fileName).Exists)
                  throw new FileNotFoundException(String.Format(Properties.Messages.FileNotFound,
                        "Minos Training Set", fileName), fileName);
            }
            catch
            {
               // A bare throw keeps the original stack trace.
               throw;
            }

            // The file exists but the native loader rejected it.
            throw new FileLoadException(String.Format(Properties.Messages.LoadFailure,
               "Minos Training Set", fileName), fileName);

         }

         fileName_ = fileName;
         Init(handle);
      }

      private TrainingSet(IntPtr handle)
      {
         // Used by Transform to wrap a handle the native side has just created. This instance
         // takes ownership of it.
         MinosNativeCall.EnsureValidHandle(handle);
         Init(handle);
      }

      /// <summary>
      /// Constructs a training set from a byte buffer.
      /// </summary>
      /// <param name="buffer">Byte buffer to deserialize from.</param>
      public TrainingSet(byte[] buffer) : this(buffer, 0, buffer.Length)
      {
      }

      /// <summary>
      /// Constructs a training set from a byte buffer, offset and
      /// length within this buffer.
      /// </summary>
      /// <param name="buffer">Byte buffer to deserialize from.</param>
      /// <param name="offset">Offset within the buffer.</param>
      /// <param name="size">Size to use within the buffer.</param>
      public TrainingSet(byte[] buffer, int offset, int size)
      {
         if (buffer == null)
            throw new ArgumentNullException("buffer");

         if (offset < 0)
            throw new ArgumentException(String.Format(Properties.Messages.UnsupportedValue, offset, ">= 0"), "offset");

         if (size < 0)
            throw new ArgumentException(String.Format(Properties.Messages.UnsupportedValue, size, ">= 0"), "size");

         // The requested range must lie within the array. Size 0 with offset equal to Length
         // passes this check.
         if ((offset + size) > buffer.Length)
            throw new ArgumentOutOfRangeException("offset + size",
               String.Format(Properties.Messages.UnsupportedValue, (size + offset), "< " + buffer.Length));

         IntPtr handle;
         bool success;

         unsafe
         {
            // Pinning keeps the array from moving while the native code reads it, and the pointer
            // is valid only inside this block. An empty buffer, or size 0 with offset equal to
            // Length, passes the checks above but fails here with IndexOutOfRangeException,
            // because buffer[offset] does not exist.
            fixed (byte* ptr = &buffer[offset])
            {
               success = MinosLib.MemoryToMTS((IntPtr)(void*)ptr, (IntPtr)size, out handle);
            }
         }
         // A true result alone is not trusted; a null handle is treated as a failed
         // deserialization too.
         if (!success || handle == IntPtr.Zero)
            throw new InvalidDataException(
               string.Format(Properties.Messages.DeserializationFailure, "Minos Training Set"));

         Init(handle);
      }

      /// <summary>
      /// The handle is validated again here because every constructor funnels through this method.
      /// </summary>
      private void Init(IntPtr handle)
      {
         MinosNativeCall.EnsureValidHandle(handle);

         // The handle must be stored before the collections are built.
         // InstanceInfoCollection(TrainingSet) reads parent.Handle in its constructor and keeps
         // that value.
         handle_ = new SafeMinosTrainingSetHandle(handle);
         images_ = new ImageInfoCollection(this);
         models_ = new ModelInfoCollection(this);
         instances_ = new InstanceInfoCollection(this);
      }

      private byte[] ToBuffer()
      {
         if (IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

         // The native size is queried first so that the array can be allocated with exactly that
         // many bytes.
         long len = (long)MinosLib.GetMTSSize(Handle);
         len = MinosNativeCall.EnsurePositiveSize(len, "Minos training set");

         byte[] data = new byte[len];

         bool success;

         unsafe
         {
            // Taking data[0] needs at least one byte, so a zero length must already have been
            // rejected by the size check above. The array stays pinned only for the duration of
            // the native copy.
            fixed (byte* ptr = &data[0])
            {
               success = MinosLib.MTSToMemory(Handle, (IntPtr)(void*)ptr, new IntPtr(len));
            }
         }

         if (!success)
            throw new InvalidDataException(
               string.Format(Properties.Messages.SerializationFailure, "Minos TrainingSet"));

         return data;
      }

      /// <summary>
      /// Transforms the Training Set Image and all its included models.
      /// </summary>
      /// <param name="transformation">The transformation Matrix.</param>
      /// <returns>A new training set with the transformed image data.</returns>
      public TrainingSet Transform(Matrix2D transformation)
      {
         if (IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
         // A zero determinant means the matrix cannot be inverted. It is rejected before any
         // native call.
         if (transformation.Det == 0)
            throw new DivideByZeroException();

         IntPtr result;
         MinosNativeCall.EnsureSuccess(MinosLib.MTSTransform(Handle, transformation, out result));

         // The result is a separate training set with its own handle. Both this set and the new
         // one have to be disposed.
         return new TrainingSet(result);
      }

      /// <summary>
      /// Saves the training set using standard file name (SaveAs)
      /// </summary>
      /// <param name="fileName">File name to use.</param>
      public void Save(string fileName)
      {
         if (IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
         if (fileName == null)
            throw new ArgumentNullException("fileName");

         if (!StringUtilities.UnmanagedStringCall(
               () => MinosLib.WriteMTSFileW(Handle, fileName),
               () => MinosLib.WriteMTSFile(Handle, fileName)))
            throw new IOException(String.Format(Properties.Messages.SaveFailure, "Minos Training Set", fileName));

         // FileName changes only after the write succeeded. The name is stored as given, without
         // expanding environment variables.
         fileName_ = fileName;
      }

      /// <summary>
      /// Checks the consistency of the Minos training set.
      /// Identifies a set of ambiguities (Multireferences), thus exposing holes
      /// in the training.
      /// </summary>
      /// <remarks>The following values for <paramref name="density"/> are defined:
      /// <list type="bullet">
      /// <item>0.000: Check at scan points only.</item>
      /// <item>0.001: Check every pixel (single pixel accuracy).</item>
      /// <item>0.125: Check every eighth pixel (linear interpolation by 2, horizontal and vertical scales to 0).</item>
      /// <item>0.250: Check every fourth pixel (linear interpolation by 2).</item>
      /// <item>0.333: Check every third pixel (interpolation by 2/3).</item>
      /// <item>0.500: Check every second pixel (linear interpolation by 2/3).</item>
      /// <item>1.000: Check every pixel and recalculate model advance (integer accuracy).</item>
      /// <item>2.000: Check every pixel and recalculate model advance (with half-value accuracy).</item>
      /// </list>
      /// </remarks>
      /// <param name="threshold">Matching threshold to identify a position as valid [between 0 and 1]</param>
      /// <param name="density">Check density</param>
      /// <returns>Array of <c>SearchResult</c> where matching quality is lies below threshold.</returns>
      public SearchResult[] CheckConsistency(double threshold, double density)
      {
         if (IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

         if (threshold < 0 || threshold > 1)
            throw new ArgumentOutOfRangeException("threshold", String.Format(
                  Properties.Messages.ValueOutOfRange, 0.0, threshold, 1.0));

         if (density < 0 || density > 1)
            throw new ArgumentOutOfRangeException("density", String.Format(
                  Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));

         IntPtr result;

         // Density is passed to the native check in thousandths and truncated toward zero. For
         // example 0.125 becomes 125, 0.333 becomes 333 and 0.001 becomes 1, while anything below
         // 0.001 becomes 0 (scan points only). The range check above limits the value to at most
         // 1000.
         if (!MinosLib.MTSConsistencyCheck(handle_.NativeHandle, threshold, (int)(density * 1000), ConsistencyCheckProgressRouting, IntPtr.Zero, out result))
            throw new CvbException(Properties.Messages.ConsistencyCheckFailed);

         return SearchResult.CreateResultListFromNativeResults(ref result, true);
      }

      /// <summary>
      /// Native progress callback. Returning false asks the native check to stop. With no
      /// subscribers the check always continues. A handler cancels by clearing Continue on the
      /// event args.
      /// </summary>
      private bool ConsistencyCheckProgressRouting(IntPtr privateData, IntPtr currentImage, IntPtr currentModel, int linesToDo)
      {
         if (ConsistencyCheckProgress == null)
            return true;

         ConsistencyCheckEventArgs e = new ConsistencyCheckEventArgs(linesToDo, currentImage, currentModel, this);
         ConsistencyCheckProgress(this, e);
         return e.Continue;
      }

      /// <summary>
      /// Triggered for every trained image while doing a consistency check.
      /// </summary>
      public event EventHandler<ConsistencyCheckEventArgs> ConsistencyCheckProgress;

      /// <summary>
      /// Triggers the <see cref="ImageAdded"/> event.
      /// </summary>
      /// <param name="img">Argument for the event.</param>
      protected virtual void OnImageAdded(ImageInfo img)
      {
         if (ImageAdded != null)
            ImageAdded(this, new ImageAddedEventArgs(img));
      }

      /// <summary>
      /// Occurs when a new image is added to the training set.
      /// </summary>
      public event EventHandler<ImageAddedEventArgs> ImageAdded;

      /// <summary>
      /// Triggers the <see cref="ImageRemoved"/> event.
      /// </summary>
      /// <param name="args">Argument for the event.</param>
      protected virtual void OnImageRemoved(ImageRemovedEventArgs args)
      {
         if (ImageRemoved != null)
            ImageRemoved(this, args);
      }

      /// <summary>
      /// Occurs when an image is removed from the training set.
      /// </summary>
      public event EventHandler<ImageRemovedEventArgs> ImageRemoved;

      /// <summary>
      /// Triggers the <see cref="ModelAdded"/> event.
      /// </summary>
      /// <param name="mdl">Argument for the event.</param>
      protected virtual void OnModelAdded(ModelInfo mdl)
      {
         if (ModelAdded != null)
            ModelAdded(this, new ModelAddedEventArgs(mdl));
      }

      /// <summary>
      /// Occurs when a new model is added to the training set.
      /// </summary>
      public event EventHandler<ModelAddedEventArgs> ModelAdded;

      /// <summary>
      /// Triggers the <see cref="ModelRemoved"/> event.
      /// </summary>
      /// <param name="args">Argument for the event.</param>
      protected virtual void OnModelRemoved(ModelRemovedEventArgs args)
      {
         if (ModelRemoved != null)
            ModelRemoved(this, args);
      }

      /// <summary>
      /// Occurs when a model is removed from the training set.
      /// </summary>
      public event EventHandler<ModelRemovedEventArgs> ModelRemoved;

      /// <summary>
      /// Triggers the <see cref="InstanceAdded"/> event.
      /// </summary>
      /// <param name="mdl">Argument for the event.</param>
      protected virtual void OnInstanceAdded(InstanceInfo mdl)
      {
         if (InstanceAdded != null)
            InstanceAdded(this, new InstanceAddedEventArgs(mdl));
      }

      /// <summary>
      /// Occurs when a new instance is added to the training set.
      /// </summary>
      public event EventHandler<InstanceAddedEventArgs> InstanceAdded;

      /// <summary>
      /// Triggers the <see cref="InstanceRemoved"/> event.
      /// </summary>
      /// <param name="args">Argument for the event.</param>
      protected virtual void OnInstanceRemoved(InstanceRemovedEventArgs args)
      {
         if (InstanceRemoved != null)
            InstanceRemoved(this, args);
      }

      /// <summary>
      /// Occurs when an instance is removed from the training set.
      /// </summary>
      public event EventHandler<InstanceRemovedEventArgs> InstanceRemoved;

      /// <summary>
      /// Number of classes in the training set.
      /// </summary>
      [Description("Name of the file from which this training set was loaded or to which this training set was saved.")]
      [Category("Minos")]
      public int ClassCount
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return MinosLib.NumMTSClasses(Handle);
         }
      }

      /// <summary>
      /// Enumeration of all instances of all models in the training set.
      /// </summary>
      [Browsable(false)]
      public InstanceInfoCollection Instances
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return instances_;
         }
      }

      /// <summary>
      /// Total number of instances that have been trained in this training set.
      /// </summary>
      [Description("Total number of instances that have been trained in this training set.")]
      [Category("Minos")]
      public int InstancesTotal
      {
         // Goes through Instances, so a disposed set throws here as well.
         get { return Instances.Count; }
      }

      /// <summary>
      /// Collection of all Images in the training set.
      /// </summary>
      [Browsable(false)]
      public ImageInfoCollection Images
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return images_;
         }
      }

      /// <summary>
      /// Collection of all models in the training set.
      /// </summary>
      [Browsable(false)]
      public ModelInfoCollection Models
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return models_;
         }
      }

      /// <summary>
      /// Name of the file from which this training set was loaded or to which this
      /// training set was saved.
      /// </summary>
      [Description("Name of the file from which this training set was loaded or to which this training set was saved.")]
      [Category("Minos")]
      public string FileName
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return fileName_;
         }
      }

      /// <summary>
      /// Tells whether the training set has been modified since it was last saved
      /// or loaded.
      /// </summary>
      [Description("Tells whether the training set has been modified since it was last saved or loaded.")]
      [Category("Minos")]
      public bool IsModified
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            bool modified;
            MinosNativeCall.EnsureSuccess(MinosLib.GetMTSModified(Handle, out modified));
            return modified;
         }
         set
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            MinosNativeCall.EnsureSuccess(MinosLib.SetMTSModified(Handle, value));
         }
      }

      /// <summary>
      /// Extent of the classes in the training set relative to the anchor point.
      /// </summary>
      [Description("Extent of the classes in the training set relative to the anchor point.")]
      [Category("Minos")]
      public Rect Extent
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            int ax, ay, bx, by;
            MinosNativeCall.EnsureSuccess(MinosLib.GetMTSExtent(Handle, out ax, out ay, out bx, out by));

            // The extent is relative to the anchor point, so ax and ay may be negative.
            return new Rect(ax, ay, bx, by);
         }
      }

      /// <summary>
      /// Feature window of the last model that has been created for the training set.
      /// </summary>
      [Description("Feature window of the last model that has been created for the training set.")]
      [Category("Minos")]
      public Rect LastFeatureWindow
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            Area2D ar;
            MinosLib.GetMTSLastFeatureWnd(Handle, out ar);
            // Rounds by adding 0.5 and taking the floor. For example 2.5 becomes 3, and -2.7
            // becomes -2.2 and then -3. Left and top come from P0, right from P1.X and bottom from
            // P2.Y.
            return new Rect(
               (int)Math.Floor(ar.P0.X + 0.5),
               (int)Math.Floor(ar.P0.Y + 0.5),
               (int)Math.Floor(ar.P1.X + 0.5),
               (int)Math.Floor(ar.P2.Y + 0.5));
         }
      }

      /// <summary>
      /// Comment string of the training set.
      /// </summary>
      [Description("Comment string of the training set.")]
      [Category("Minos")]
      public string Comment
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            return StringUtilities.UnmanagedStringCall(
               () =>
               {
                  IntPtr ptr = MinosLib.MTSCommentW(Handle);
                  if (ptr == IntPtr.Zero)
                     return string.Empty;
                  return Marshal.PtrToStringUni(ptr);
               },
               () =>
               {
                  IntPtr ptr = MinosLib.MTSComment(Handle);
                  if (ptr == IntPtr.Zero)
                     return string.Empty;
                  return Marshal.PtrToStringAnsi(ptr);
               });
         }
         set
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            MinosNativeCall.EnsureSuccess(StringUtilities.UnmanagedStringCall(
                                             () => MinosLib.SetMTSCommentW(Handle, value ?? string.Empty),
                                             () => MinosLib.SetMTSComment(Handle, value ?? string.Empty)));
         }
      }

      /// <summary>
      /// Expectation radius is the radius that is searched for the best occurrence
      /// of a sample when adding a new sample to the training set.
      /// </summary>
      /// <remarks>
      /// <para>
      /// The minimum value for the Expectation radius is 0.01, because smaller value
      /// would cause the training set build process to fail because of its behavior
      /// during the building process.
      /// </para>
      /// </remarks>
      [Description("Expectation radius is the radius that is searched for the best occurrence of a sample when adding a new sample to the training set.")]
      [Category("Minos")]
      public double ExpectationRadius
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            double expectationRadius, correlationThreshold;
            MinosLib.GetMTSCorelParams(Handle, out expectationRadius, out correlationThreshold);

            return expectationRadius;
         }
         set
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            // Only negative values are rejected here, so 0 reaches the native call.
            if (value < 0.0)
               throw new ArgumentOutOfRangeException(
                  String.Format(Properties.Messages.UnsupportedValue, value, ">0"));

            // The native setter takes both parameters, so the current correlation threshold is
            // read and passed back unchanged.
            MinosNativeCall.EnsureSuccess(MinosLib.SetMTSCorelParams(Handle, value, CorrelationThreshold));
         }
      }

      /// <summary>
      /// Correlation threshold is the correlation value below which Minos will suggest
      /// the generation of a new model rather over the generation of a new instance of
      /// an existing model with which the new instance correlates poorly.
      /// </summary>
      [Description("Correlation threshold is the correlation value below which Minos will suggest the generation of a new model rather over the generation of a new instance of an existing model with which the new instance correlates poorly.")]
      [Category("Minos")]
      public double CorrelationThreshold
      {
         get
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            double expectationRadius, correlationThreshold;
            MinosLib.GetMTSCorelParams(Handle, out expectationRadius, out correlationThreshold);

            return correlationThreshold;
         }
         set
         {
            if (IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            // Only negative values are rejected here.
            if (value < 0.0)
               throw new ArgumentOutOfRangeException(
                  String.Format(Properties.Messages.ValueOutOfRange, "0.0", value,  "1.0"));

            // The current expectation radius is read and passed back unchanged, because both
            // values are set together.
            MinosNativeCall.EnsureSuccess(MinosLib.SetMTSCorelParams(Handle, ExpectationRadius, value));
         }
      }

      /// <summary>
      /// The native handle. Do not use unless you know what you are doing.
      /// </summary>
      public IntPtr Handle
      {
         get { return handle_.NativeHandle; }
      }

      /// <summary>
      /// Tests if the native handle has already been disposed.
      /// </summary>
      [Description("Tests if the native handle has already been disposed.")]
      [Category("Behavior")]
      public bool IsDisposed
      {
         get { return handle_.IsInvalid; }
      }

      #region Event support

      /// <summary>
      /// Triggered when the underlying native handle is about to be disposed.
      /// This event is chiefly used by other CVB types to monitor validity of their
      /// handles to other CVB types. In those cases, if the sender is disposed, all
      /// dependent monitors are triggered using this event. The dependent monitors
      /// will then dispose themselves because without their parent surface they
      /// become meaningless.
      /// </summary>
      public event NativeHandleEventDelegate ObjectDisposing;
      #endregion

      // Methods
      #region Dispose pattern implementation

      /// <summary>
      /// Disposes the object
      /// </summary>
      public void Dispose()
      {
         // Dependent objects are told before the handle is released, so they can still use it
         // while reacting. Exceptions from their handlers are swallowed so that disposal always
         // goes ahead.
         if (ObjectDisposing != null)
            try
            {
               ObjectDisposing(this);
            }
            catch
            {
            }
         Dispose(true);
         // Cleanup has already run, so the finalizer would only repeat it.
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Disposal finalizer (destructor)
      /// </summary>
      ~TrainingSet()
      {
         Dispose(false);
      }

      /// <summary>
      /// Training set specific disposal code
      /// </summary>
      /// <param name="disposing">True if calling from the public <see cref="Dispose()"/> method.</param>
      protected virtual void Dispose(bool disposing)
      {
         // The finalizer also runs for objects whose constructor threw before Init, when handle_
         // is still null. That is why null is tested here.
         if (handle_ != null)
            handle_.Dispose();
      }
      #endregion

      #region Equals, GetHashCode and ==/!=
      /// <summary>
      /// Returns the hash code of this object.
      /// </summary>
      public override int GetHashCode()
      {
         return base.GetHashCode();
      }

      /// <summary>
      /// Indicates whether all parameters of this object are identical to another one.
      /// </summary>
      /// <param name="obj">The other object to compare to.</param>
      public override bool Equals(object obj)
      {
         // Equals throws ObjectDisposedException instead of returning false when either set is
         // disposed. Collection methods call Parent.Equals, so a disposed owner surfaces there as
         // that exception.
         if (IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

         if ((obj == null) || !(obj is TrainingSet))
            return false;

         TrainingSet other = (obj as TrainingSet);
         if (other.IsDisposed)
            throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

         // Two wrappers are equal when they wrap the same native handle.
         return other.Handle == Handle;
      }

      #endregion

      #region TrainingSetObject
      /// <summary>
      /// Common base class for training set info types.
      /// </summary>
      public abstract class TrainingSetObject
      {
         /// <summary>
         /// Every info object keeps its training set so that disposal checks and cross-set checks
         /// can be made against it.
         /// </summary>
         internal readonly TrainingSet parentMTS_;
         internal delegate IntPtr GetNativeHandleCallback(IntPtr parentHandle, int index);
         internal readonly IntPtr nativeHandle_;

         /// <summary>
         /// Native handle of the collection parent.
         /// </summary>
         protected readonly IntPtr collectionParent_;

         /// <summary>
         /// Calls the appropriate minos library function to determine the index
         /// of this object.
         /// </summary>
         protected abstract int GetIndex();

         /// <summary>
         /// Creates an image representation of this object
         /// </summary>
         protected abstract SharpImg CreateImageRepresentation();

         // C'tor only resolves the native handle; the image is created lazily
         internal TrainingSetObject(TrainingSet parent, IntPtr collectionParent, int index, GetNativeHandleCallback getNativeHandle)
         {
            if (parent == null)
               throw new ArgumentNullException("parent");
            if (getNativeHandle == null)
               throw new ArgumentNullException("getNativeHandle");
            if (parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (collectionParent == IntPtr.Zero)
               throw new ArgumentException("collectionParent");

            parentMTS_ = parent;

            collectionParent_ = collectionParent;
            // The native handle is resolved once from the index and kept. If earlier items are
            // removed later, this wrapper still refers to the same native object, and Index is
            // recomputed from the handle each time.
            nativeHandle_ = getNativeHandle(collectionParent_, index);
         }

         internal TrainingSetObject(TrainingSet parent, int index, GetNativeHandleCallback getNativeHandle) :
            this(parent, parent.Handle, index, getNativeHandle)
         {}

         /// <summary>
         /// The index of this object in the Training Set's master collection.
         /// </summary>
         [Category("Minos")]
         [Description("The index of this object in the Training Set's master collection.")]
         public int Index
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               return GetIndex();
            }
         }

         /// <summary>
         /// The image is built lazily on first access and cached per wrapper object. ModelInfo
         /// replaces or clears it when the model changes.
         /// </summary>
         internal SharpImg _img;
         /// <summary>
         /// Image representation of this object.
         /// </summary>
         [Category("Minos")]
         [Description("Image representation of this object.")]
         public SharpImg Image
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               if (_img == null)
                  _img = CreateImageRepresentation();
               return _img;
            }
         }
      }
      #endregion

      #region ImageInfo
      /// <summary>
      /// Class representing a training set image
      /// </summary>
      public sealed class ImageInfo : TrainingSetObject
      {
         private readonly ImageInstanceInfoCollection instances_;

         internal ImageInfo(TrainingSet mts, int index) :
            base(mts, index, MinosLib.MTSImage)
         {
            // Instances of this image only, enumerated through the image's native handle.
            instances_ = new ImageInstanceInfoCollection(parentMTS_, nativeHandle_);
         }

         /// <summary>
         /// Serves as a hash function for a particular type.
         /// </summary>
         /// <returns>The handle hash code of this object.</returns>
         public override int GetHashCode()
         {
            return IntPtrUtilities.ToHashCode(nativeHandle_);
         }

         /// <summary>
         /// Determines whether the specified System.Object is equal to the
         /// current System.Object.
         /// </summary>
         /// <param name="obj">The System.Object to compare with the current
         /// System.Object.</param>
         /// <returns>true if the specified System.Object is equal to the current
         /// System.Object; otherwise, false.</returns>
         public override bool Equals(object obj)
         {
            if (obj == null || !(obj is ImageInfo))
               return false;

            // Wrappers created by separate indexer calls compare equal when they wrap the same
            // native image.
            return (obj as ImageInfo).nativeHandle_ == nativeHandle_;
         }

         /// <summary>
         /// Gets index of this.
         /// </summary>
         protected override int GetIndex()
         {
            return MinosLib.MTSImageIndex(nativeHandle_);
         }

         /// <summary>
         /// Creates a image representation from scratch.
         /// </summary>
         protected override SharpImg CreateImageRepresentation()
         {
            return SharpImg.FromHandle(MinosLib.GetImageFromImage(nativeHandle_), ShareObject.No);
         }

         #region == and != operator overloads
         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="ImageInfo"/> class are equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         /// <returns>true if lhs and rhs are equal; otherwise, false.</returns>
         public static bool operator ==(ImageInfo lhs, ImageInfo rhs)
         {
            // ReferenceEquals also covers both sides being null. The casts to object keep the null
            // tests from calling this operator recursively.
            if (ReferenceEquals(lhs, rhs))
               return true;

            if ((object)lhs == null) return false;
            if ((object)rhs == null) return false;

            return lhs.Equals(rhs);
         }

         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="ImageInfo"/> class are not equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         ///<returns>true if lhs and rhs are unequal; otherwise false.</returns>
         public static bool operator !=(ImageInfo lhs, ImageInfo rhs)
         {
            return !(lhs == rhs);
         }
         #endregion

         /// <summary>
         /// Transform the training set image using the given transformation matrix.
         /// After the transformation has been applied, the model positions must analog
         /// to InstanzeCheck and ConsistencyCheck functions be retrained. This is
         /// done automatically.
         /// </summary>
         /// <param name="matrix">Transformation matrix to apply to the training set image.</param>
         public void TransformImageAndInstances(Matrix2D matrix)
         {
            if (parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            // A false result is reported as DivideByZeroException, the same exception Transform
            // uses for a singular matrix. On success the native side has appended the transformed
            // image.
            if (!MinosLib.TransformMTSImage(nativeHandle_, matrix))
               throw new DivideByZeroException();
            else
               parentMTS_.OnImageAdded(parentMTS_.Images[parentMTS_.Images.Count - 1]); // new image has been added at the end
         }

         /// <summary>
         /// Checks the consistency of the image against all models contained in the
         /// training set.
         /// Identifies a set of ambiguities (Multireferences), thus exposing holes
         /// in the training.
         /// </summary>
         /// <remarks>The following values for density are defined:
         /// <list type="bullet">
         /// <item>0.000: Check at scan points only.</item>
         /// <item>0.001: Check every pixel (single pixel accuracy).</item>
         /// <item>0.125: Check every eighth pixel (linear interpolation by 2, horizontal and vertical scales to 0).</item>
         /// <item>0.250: Check every fourth pixel (linear interpolation by 2).</item>
         /// <item>0.333: Check every third pixel (interpolation by 2/3).</item>
         /// <item>0.500: Check every second pixel (linear interpolation by 2/3).</item>
         /// <item>1.000: Check every pixel and recalculate model advance (integer accuracy).</item>
         /// <item>2.000: Check every pixel and recalculate model advance (with half-value accuracy).</item>
         /// </list>
         /// </remarks>
         /// <param name="threshold">Matching threshold to identify a position as valid [between 0 and 1]</param>
         /// <param name="density">Check density</param>
         /// <returns>Array of <c>SearchResult</c> where matching quality is lies below threshold.</returns>
         public SearchResult[] CheckConsistency(double threshold, double density)
         {
            if (parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            if (threshold < 0 || threshold > 1)
               throw new ArgumentOutOfRangeException("threshold", String.Format(Properties.Messages.ValueOutOfRange, 0.0, threshold, 1.0));
            if (density < 0 || density > 1)
               throw new ArgumentOutOfRangeException("density", String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));

            IntPtr result;
            if (!MinosLib.MTSImageCheck(nativeHandle_, threshold, (int)(density * 1000), ConsistencyCheckProgressRouting, IntPtr.Zero, out result))
               throw new CvbException(Properties.Messages.ConsistencyCheckFailed);

            return SearchResult.CreateResultListFromNativeResults(ref result, true);
         }

         /// <summary>
         /// Enumeration of all instances of all models in the image.
         /// </summary>
         [Browsable(false)]
         public ImageInstanceInfoCollection Instances
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               return instances_;
            }
         }

         private bool ConsistencyCheckProgressRouting(IntPtr privateData, IntPtr currentImage, IntPtr currentModel, int linesToDo)
         {
            if (ConsistencyCheckProgress == null)
               return true;

            // Progress reports name the owning training set, not this image.
            ConsistencyCheckEventArgs e = new ConsistencyCheckEventArgs(linesToDo, currentImage, currentModel, parentMTS_);
            ConsistencyCheckProgress(this, e);
            return e.Continue;
         }

         /// <summary>
         /// Triggered for every trained image while doing a consistency check.
         /// </summary>
         private event EventHandler<ConsistencyCheckEventArgs> ConsistencyCheckProgress;
      }
      #endregion

      #region InstanceInfo
      /// <summary>
      /// Class that allows to access information about an instance in the training set.
      /// </summary>
      public sealed class InstanceInfo : TrainingSetObject
      {
         internal InstanceInfo(TrainingSet mts, IntPtr collectionParent, int index, GetNativeHandleCallback getNativeHandle) :
            base(mts, collectionParent, index, getNativeHandle)
         {}

         /// <summary>
         /// Index of this instance (already done by <see cref="TrainingSetObject.Index"/>)
         /// </summary>
         protected override int GetIndex()
         {
            return MinosLib.InstanceIndex(nativeHandle_);
         }

         /// <summary>
         /// Creates an image representation from scratch.
         /// </summary>
         protected override SharpImg CreateImageRepresentation()
         {
            return SharpImg.FromHandle(MinosLib.CreateImageFromInstance(nativeHandle_), ShareObject.Yes);
         }

         /// <summary>
         /// Indicates whether two instances have equal values.
         /// </summary>
         /// <param name="obj">The object to compare.</param>
         /// <returns>True if both objects are equal; otherwise, false.</returns>
         public override bool Equals(object obj)
         {
            if (obj == null || !(obj is InstanceInfo))
               return false;

            InstanceInfo ii = obj as InstanceInfo;
            // Location, SourceImage and the handle are all read from the native side on every
            // comparison. Equal objects always share a handle, which keeps this consistent with
            // GetHashCode.
            if (ii.Location == Location && ii.SourceImage == SourceImage && ii.nativeHandle_ == nativeHandle_)
               return true;

            return false;
         }

         /// <summary>
         /// Serves as a hash function.
         /// </summary>
         /// <returns>The same as the handle's hashcode.</returns>
         public override int GetHashCode()
         {
            return IntPtrUtilities.ToHashCode(nativeHandle_);
         }

         #region == and != operator overloads
         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="InstanceInfo"/> class are equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         /// <returns>true if lhs and rhs are equal; otherwise, false.</returns>
         public static bool operator ==(InstanceInfo lhs, InstanceInfo rhs)
         {
            if (ReferenceEquals(lhs, rhs))
               return true;

            if ((object)lhs == null) return false;
            if ((object)rhs == null) return false;

            return lhs.Equals(rhs);
         }

         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="InstanceInfo"/> class are not equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         ///<returns>true if lhs and rhs are unequal; otherwise false.</returns>
         public static bool operator !=(InstanceInfo lhs, InstanceInfo rhs)
         {
            return !(lhs == rhs);
         }
         #endregion

         /// <summary>
         /// Gets correlation value of this instance (normally, it will report 1.0).
         /// </summary>
         public double GetCorrelation()
         {
            // Model returns a new ModelInfo on every call, so its image is built afresh each time.
            // Image is cached on this instance.
            return Correlation.Search(Model.Image, Image, 1.0).Quality;
         }

         /// <summary>
         /// The image from which this instance has been trained.
         /// </summary>
         [Category("Minos")]
         [Description("The image from which this instance has been trained.")]
         public ImageInfo SourceImage
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // The image is looked up by its current index, and a new wrapper is returned on
               // every call. It still compares equal to other wrappers of the same image, because
               // ImageInfo equality uses the native handle.
               return new ImageInfo(parentMTS_, MinosLib.MTSImageIndex(MinosLib.GetImageFromInstance(nativeHandle_)));
            }
         }

         /// <summary>
         /// Position in the <see cref="SourceImage"/> from which this instance has been
         /// extracted.
         /// </summary>
         [Category("Minos")]
         [Description("Position in the SourceImage from which this instance has been extracted.")]
         public Point2Dd Location
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               double x = MinosLib.InstanceX(nativeHandle_);
               double y = MinosLib.InstanceY(nativeHandle_);
               return new Point2Dd(x, y);
            }
         }

         /// <summary>
         /// The Training Set Model into which this instance has been trained.
         /// </summary>
         [Category("Minos")]
         [Description("The Training Set Model into which this instance has been trained.")]
         public ModelInfo Model
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // A new ModelInfo is returned on every call, and each one subscribes to the
               // training set's instance events.
               return new ModelInfo(parentMTS_, MinosLib.MTSModelIndex(MinosLib.GetModelFromInstance(nativeHandle_)));
            }
         }
      }
      #endregion

      #region ModelInfo
      /// <summary>
      /// Class to access informaiton about a model in the training set.
      /// </summary>
      public sealed class ModelInfo : TrainingSetObject
      {
         private readonly ModelInstanceInfoCollection instances_;

         internal ModelInfo(TrainingSet mts, int index) :
            base(mts, index, MinosLib.MTSModel)
         {
            instances_ = new ModelInstanceInfoCollection(parentMTS_, nativeHandle_);
            // Every ModelInfo subscribes to the training set's instance events. This includes the
            // short-lived ones created by indexers, enumeration and InstanceInfo.Model. The
            // handlers hold this object only weakly and unsubscribe once it has been collected.
            WeakReference weakSelf = new WeakReference(this);
            EventHandler<InstanceAddedEventArgs> added = null;
            EventHandler<InstanceRemovedEventArgs> removed = null;
            void Forward(object s, EventArgs e)
            {
               ModelInfo self = weakSelf.Target as ModelInfo;
               if (self != null)
                  self.ParentMTSInstancesChanged(s, e);
               else
               {
                  mts.InstanceAdded -= added;
                  mts.InstanceRemoved -= removed;
               }
            }
            added = Forward;
            removed = Forward;
            mts.InstanceAdded += added;
            mts.InstanceRemoved += removed;
         }

         /// <summary>
         /// Any instance added or removed anywhere in the training set drops this model's cached
         /// image, not only changes to this model's own instances.
         /// </summary>
         private void ParentMTSInstancesChanged(object sender, EventArgs e)
         {
            // Instances have been added or removed => the image is regenerated
            // on next access.
            _img = null;
         }

         #region == and != operator overloads
         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="ModelInfo"/> class are equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         /// <returns>true if lhs and rhs are equal; otherwise, false.</returns>
         public static bool operator ==(ModelInfo lhs, ModelInfo rhs)
         {
            if (ReferenceEquals(lhs, rhs))
               return true;

            if ((object)lhs == null) return false;
            if ((object)rhs == null) return false;

            return lhs.Equals(rhs);
         }

         /// <summary>
         /// Determines whether two specified instances of the
         /// <see cref="ModelInfo"/> class are not equal.
         /// </summary>
         /// <param name="lhs">The left hand side in the comparison.</param>
         /// <param name="rhs">The right hand side in the comparison.</param>
         ///<returns>true if lhs and rhs are unequal; otherwise false.</returns>
         public static bool operator !=(ModelInfo lhs, ModelInfo rhs)
         {
            return !(lhs == rhs);
         }
         #endregion

         /// <summary>
         /// Gets this.Index.
         /// </summary>
         protected override int GetIndex()
         {
            return MinosLib.MTSModelIndex(nativeHandle_);
         }

         /// <summary>
         /// Creates a representative image.
         /// </summary>
         protected override SharpImg CreateImageRepresentation()
         {
            return SharpImg.FromHandle(MinosLib.GetImageFromModel(nativeHandle_), ShareObject.No);
         }

         /// <summary>
         /// Determines whether the specified System.Object is equal to the
         /// current System.Object.
         /// </summary>
         /// <param name="obj">The System.Object to compare with the current
         /// System.Object.</param>
         /// <returns>true if the specified System.Object is equal to the current
         /// System.Object; otherwise, false.</returns>
         public override bool Equals(object obj)
         {
            if (obj == null || !(obj is ModelInfo))
               return false;

            return (obj as ModelInfo).nativeHandle_ == nativeHandle_;
         }

         /// <summary>
         /// Serves as a hash function for a particular type.
         /// </summary>
         /// <returns>The hash code (same as the hashcode of the handle).</returns>
         public override int GetHashCode()
         {
            return IntPtrUtilities.ToHashCode(nativeHandle_);
         }

         /// <summary>
         /// Name of this model.
         /// </summary>
         [Category("Minos")]
         [Description("Name of this model.")]
         public string Name
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // The pointer comes from either the wide or the ANSI getter. The decoding call
               // below must take the same branch so that the bytes are read in the encoding they
               // were written in.
               IntPtr ptr = StringUtilities.UnmanagedStringCall(
                  () => MinosLib.GetModelNameW(nativeHandle_),
                  () => MinosLib.GetModelName(nativeHandle_));
               if (ptr == IntPtr.Zero)
                  return string.Empty;

               return StringUtilities.UnmanagedStringCall(
                  () => Marshal.PtrToStringUni(ptr),
                  () => Marshal.PtrToStringAnsi(ptr));
            }
            set
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
               if (value == null)
                  throw new ArgumentNullException();
               // An unchanged name skips the native call.
               if (value == Name)
                  return;

               MinosNativeCall.EnsureSuccess(StringUtilities.UnmanagedStringCall(
                  () => MinosLib.SetModelNameW(nativeHandle_, value),
                  () => MinosLib.SetModelName(nativeHandle_, value)));
            }
         }

         /// <summary>
         /// Advance vector of this model.
         /// </summary>
         [Category("Minos")]
         [Description("Advance vector of this model.")]
         public Point2Dd AdvanceVector
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               double advanceX, advanceY;
               MinosNativeCall.EnsureSuccess(MinosLib.GetModelAdvance(nativeHandle_, out advanceX, out advanceY));
               return new Point2Dd(advanceX, advanceY);
            }
            set
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               MinosNativeCall.EnsureSuccess(MinosLib.SetModelAdvance(nativeHandle_, value.X, value.Y));
            }
         }

         /// <summary>
         /// Feature Window of this model.
         /// </summary>
         [Category("Minos")]
         [Description("Feature Window of this model.")]
         public Rect FeatureWindow
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               Area2D result;
               MinosNativeCall.EnsureSuccess(MinosLib.GetFeatureWindow(nativeHandle_, out result));
               // Each coordinate is truncated toward zero, so 3.9 becomes 3 and -2.7 becomes -2.
               // Left and top come from P0, right from P1.X and bottom from P2.Y.
               return new Rect((int)result.P0.X, (int)result.P0.Y, (int)result.P1.X, (int)result.P2.Y);
            }
            set
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // The native side refuses windows that do not fit the model, and that refusal is
               // reported as ArgumentException.
               if (!MinosLib.SetFeatureWindow(nativeHandle_, new Area2D(value)))
                  throw new ArgumentException(String.Format(Properties.Messages.IncompatibleFeatureWindow, value));

               // The feature window has changed, so the cached image no longer matches and has to
               // be rebuilt on next access.
               OnImageUpdated();
            }
         }

         /// <summary>
         /// Origin of this model.
         /// </summary>
         [Category("Minos")]
         [Description("Origin of this model.")]
         public Point2Dd Origin
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // Reading the origin builds and caches the model image if it has not been created
               // yet.
               Point2Dd t = Image.CoordinateSystem.Translation;
               return new Point2Dd(t.X, t.Y);
            }
            set
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               // The coordinate system is read, its translation replaced, and the whole matrix
               // assigned back to the image.
               AffineMatrix2D mat = Image.CoordinateSystem;
               mat.Translation = value;

               Image.CoordinateSystem = mat;

               // This runs only after the cached image carries the new origin.
               MinosLib.TranslateModelOrigin(nativeHandle_);
            }
         }

         /// <summary>
         /// Enumeration of all instances of the model..
         /// </summary>
         [Browsable(false)]
         public ModelInstanceInfoCollection Instances
         {
            get
            {
               if (parentMTS_.IsDisposed)
                  throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

               return instances_;
            }
         }

         /// <summary>
         /// Checks the consistency of the image against the trained model using the area predetermined
         /// by transWnd (if specified).
         /// Identifies a set of ambiguities (Multireferences), thus exposing holes
         /// in the training.
         /// </summary>
         /// <remarks>The following values for density are defined:
         /// <list type="bullet">
         /// <item>0.000: Check at scan points only.</item>
         /// <item>0.001: Check every pixel (single pixel accuracy).</item>
         /// <item>0.125: Check every eighth pixel (linear interpolation by 2, horizontal and vertical scales to 0).</item>
         /// <item>0.250: Check every fourth pixel (linear interpolation by 2).</item>
         /// <item>0.333: Check every third pixel (interpolation by 2/3).</item>
         /// <item>0.500: Check every second pixel (linear interpolation by 2/3).</item>
         /// <item>1.000: Check every pixel and recalculate model advance (integer accuracy).</item>
         /// <item>2.000: Check every pixel and recalculate model advance (with half-value accuracy).</item>
         /// </list>
         /// </remarks>
         /// <param name="trainingSetImage">Training Set Image to check against. If <c>null</c> an
         /// <see cref="ArgumentNullException"/> is thrown.</param>
         /// <param name="threshold">Matching threshold to identify a position as valid [between 0 and 1]</param>
         /// <param name="density">Check density</param>
         /// <returns>Array of <c>SearchResult</c> where matching quality is lies below threshold.</returns>
         public SearchResult[] CheckConsistency(ImageInfo trainingSetImage, double threshold, double density)
         {
            if (parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (threshold < 0 || threshold > 1)
               throw new ArgumentOutOfRangeException("threshold", String.Format(Properties.Messages.ValueOutOfRange, 0.0, threshold, 1.0));
            if (density < 0 || density > 1)
               throw new ArgumentOutOfRangeException("density", String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));
            // The range checks run first, so a null image with an invalid threshold reports the
            // threshold.
            if (trainingSetImage == null)
               throw new ArgumentNullException("trainingSetImage");

            IntPtr result;
            if (!MinosLib.MTSModelImageCheck(nativeHandle_, trainingSetImage.nativeHandle_, threshold, (int)(density * 1000), ConsistencyCheckProgressRouting, IntPtr.Zero, out result))
               throw new CvbException(Properties.Messages.ConsistencyCheckFailed);

            return SearchResult.CreateResultListFromNativeResults(ref result, true);
         }

         /// <summary>
         /// Checks the consistency of the image against the trained model.
         /// Identifies a set of ambiguities (Multireferences), thus exposing holes
         /// in the training.
         /// </summary>
         /// <remarks>
         /// <para>Executes the same check as the function <c>CheckConsistency</c>, but
         /// no position as valid ChRes_C_ok is returned.</para>
         /// <para>The following values for density are defined:
         /// <list type="bullet">
         /// <item>0.000: Check at scan points only.</item>
         /// <item>0.125: Check every eighth pixel (linear interpolation by 2, horizontal and vertical scales to 0).</item>
         /// <item>0.250: Check every fourth pixel (linear interpolation by 2).</item>
         /// <item>0.333: Check every third pixel (interpolation by 2/3).</item>
         /// <item>0.500: Check every second pixel (linear interpolation by 2/3).</item>
         /// <item>1.000: Check every pixel (integer accuracy).</item>
         /// <item>2.000: Check every pixel (with half-value accuracy).</item>
         /// </list>
         /// </para>
         /// </remarks>
         /// <param name="threshold">Matching threshold to identify a position as valid [between 0 and 1]</param>
         /// <param name="density">Check density</param>
         /// <returns>Array of <c>SearchResult</c> where matching quality is lies below threshold.</returns>
         public SearchResult[] CheckConsistency(double threshold, double density)
         {
            if (parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (threshold < 0 || threshold > 1)
               throw new ArgumentOutOfRangeException("threshold", String.Format(Properties.Messages.ValueOutOfRange, 0.0, threshold, 1.0));
            if (density < 0 || density > 1)
               throw new ArgumentOutOfRangeException("density", String.Format(Properties.Messages.ValueOutOfRange, 0.0, density, 1.0));

            IntPtr result;
            if (!MinosLib.MTSModelCheck(nativeHandle_, threshold, (int)(density * 1000), ConsistencyCheckProgressRouting, IntPtr.Zero, out result))
               throw new CvbException(Properties.Messages.ConsistencyCheckFailed);

            return SearchResult.CreateResultListFromNativeResults(ref result, true);
         }

         /// <summary>
         /// Gets maximum feature window for the model relative to origin. Negative
         /// values refer to feature window entries to the left or to top of origin.
         /// </summary>
         /// <param name="left">Integer to receive maximum left value for feature window.</param>
         /// <param name="top">Integer to receive maximum top value for feature window.</param>
         /// <param name="right">Integer to receive maximum right value for feature window.</param>
         /// <param name="bottom">Integer to receive maximum bottom value for feature window.</param>
         public void GetMaxFeatureWindow(out int left, out int top, out int right, out int bottom)
         {
            // All four limits start at Int32.MaxValue and shrink to the smallest distance over all
            // instances. With no instances they stay there, and the negation below turns left and
            // top into -2147483647. Negating Int32.MaxValue cannot overflow; only Int32.MinValue
            // would.
            left = top = right = bottom = Int32.MaxValue;

            foreach (InstanceInfo variable in Instances)
            {
               if (variable.Location.X < left)
                  left = (int)Math.Round(variable.Location.X);
               if (variable.Location.Y < top)
                  top = (int)Math.Round(variable.Location.Y);
               // The comparison uses the unrounded distance, while the stored value uses the
               // rounded location minus one. For an instance at (10.4, 20.6) in a 100 x 50 image:
               // left = 10, top = 21, right = 100 - 10 - 1 = 89, bottom = 50 - 21 - 1 = 28. After
               // the negation below the result is (-10, -21, 89, 28).
               if (variable.SourceImage.Image.Width - variable.Location.X < right)
                  right = (variable.SourceImage.Image.Width - (int)Math.Round(variable.Location.X) - 1);
               if (variable.SourceImage.Image.Height - variable.Location.Y < bottom)
                  bottom = (variable.SourceImage.Image.Height - (int)Math.Round(variable.Location.Y) - 1);
            }

            // left and top denote the distance of the pixels left and above the model origin
            // they have to be turned against the convention, that smaller values mean
            // "outer" left and top positions
            left = -left;
            top = -top;
         }

         /// <summary>
         /// Gets maximum feature window for the model relative to origin. 
         /// </summary>
         /// <returns>Returns an Rectangle object representing the feature window in model relative position.</returns>
         public Rect GetMaxFeatureWindow()
         {
            int left, top, right, bottom;
            GetMaxFeatureWindow(out left, out top, out right, out bottom);
            // Left and top are zero or negative, with right and bottom as distances to the right
            // of and below the origin.
            return new Rect(left, top, right, bottom);
         }


         /// <summary>
         /// Gets the extractable area where the current model can be used for a very fast
         /// scan on the given Image. Useful after the modification of a model (feature
         /// window modification) to be able to update the minimum overlap area between
         /// the modified model and the trained image.
         /// </summary>
         /// <param name="img">Trained image</param>
         /// <returns>Returns a Rectangle where the extractable area is stored.</returns>
         public Rect GetExtractableArea(ImageInfo img)
         {
            if (img == null)
               throw new NullReferenceException();
            if (parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            // The image may belong to another training set, so its own parent is checked
            // separately.
            if (img.parentMTS_.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet.ImageInfo).Name));

            // The feature window is relative to the origin, so its left and top are normally
            // negative. For a window (-5, -4, 7, 6) on a 640 x 480 image the area is (5, 4, 632,
            // 473), where 640 - 7 - 1 = 632 and 480 - 6 - 1 = 473.
            int left = -FeatureWindow.Left;
            int top = -FeatureWindow.Top;
            int right = img.Image.Width - FeatureWindow.Right - 1;
            int bottom = img.Image.Height - FeatureWindow.Bottom - 1;

            return new Rect(left, top, right, bottom);
         }

         private bool ConsistencyCheckProgressRouting(IntPtr privateData, IntPtr currentImage, IntPtr currentModel, int linesToDo)
         {
            if (ConsistencyCheckProgress == null)
               return true;

            ConsistencyCheckEventArgs e = new ConsistencyCheckEventArgs(linesToDo, currentImage, currentModel, parentMTS_);
            ConsistencyCheckProgress(this, e);
            return e.Continue;
         }

         /// <summary>
         /// Triggered for every trained image while doing a consistency check.
         /// </summary>
         private event EventHandler<ConsistencyCheckEventArgs> ConsistencyCheckProgress;

         private event EventHandler ImageUpdated;

         private void OnImageUpdated()
         {
            // The cached image is dropped before the event is raised. Handlers that read Image
            // then get one built from the new feature window.
            _img = null;
            if (ImageUpdated != null)
               ImageUpdated(this, new EventArgs());
         }
      }

      #endregion

      #region TrainingSetObjectInfoCollection
      // Actual implementations of the collections
      /// <summary>
      /// Base class for child collections of the Minos training set.
      /// This class has been created to allow for object identity checks.
      /// </summary>
      /// <typeparam name="TParent">Type of the owner object.</typeparam>
      /// <typeparam name="TInfo">Type of the child.</typeparam>
      public abstract class TrainingSetObjectInfoCollection<TParent, TInfo> : InfoCollection<TParent, TInfo>
         where TInfo : TrainingSetObject
         where TParent : INativeHandle
      {
         internal TrainingSetObjectInfoCollection(TParent parent) : base(parent)
         {}

         /// <summary>
         /// Search for the TrainingSetObject and returns its index in the owner.
         /// </summary>
         /// <param name="obj">Object to search for.</param>
         /// <returns>Index of the object within the training Set; -1 if object has not been found.</returns>
         /// <exception cref="ArgumentNullException">Thrown if <paramref name="obj"/> is <c>null</c>.</exception>
         public int IndexOf(TInfo obj)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            if (obj == null)
               throw new ArgumentNullException("obj");

            // Objects from another training set are never found, so no search is made.
            if (!Parent.Equals(obj.parentMTS_))
               return -1;

            return IndexOf(obj.nativeHandle_);
         }

         internal int IndexOf(IntPtr nativeHandle)
         {
            // A null handle never matches any entry.
            if (nativeHandle == IntPtr.Zero)
               return -1;

            // do a linear search for the native pointer
            for (int i = 0; i < Count; ++i)
            {
               // Each step creates a new wrapper and queries the native side, so the search is
               // linear in Count.
               if (GetInfo(i).nativeHandle_ == nativeHandle)
                  return i;
            }

            return -1;
         }
      }

      #endregion

      #region ImageInfoCollection
      /// <summary>
      /// Contains all image infos in the training set.
      /// </summary>
      public sealed class ImageInfoCollection : TrainingSetObjectInfoCollection<TrainingSet, ImageInfo>
      {
         internal ImageInfoCollection(TrainingSet parent) :
            base(parent)
         {}

         /// <summary>
         /// Determines the count of the collection
         /// </summary>
         protected override int GetCount()
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            // The count is read from the native side on every call, so it follows additions and
            // removals immediately.
            return MinosLib.NumMTSImages(Parent.Handle);
         }

         /// <summary>
         /// Obtains an <see cref="ImageInfo"/> object from the collection for a given index.
         /// </summary>
         /// <param name="index">Index of the <see cref="ImageInfo"/> object to retrieve.</param> 
         protected override ImageInfo GetInfo(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            return new ImageInfo(Parent, index);
         }

         /// <summary>
         /// Gets the <see cref="ImageInfo"/> object with index <paramref name="index"/>
         /// of the current collection.
         /// </summary>
         public ImageInfo this[int index]
         {
            get { return GetInfo(index); }
         }

         /// <summary>
         /// Add a new image to the training set. The image will be copied from <paramref name="img"/>
         /// and converted to monochrome if not already monochrome.
         /// </summary>
         /// <param name="img">The image to add.</param>
         public void Add(SharpImg img)
         {
            // Only the first plane is used, so a multi-plane image contributes that plane alone.
            Add(img.Planes[0]);
         }

         /// <summary>
         /// Add a new image to the training set. The image will be copied from
         /// <paramref name="plane"/> and, if necessary, converted to 8-bit monochrome.
         /// </summary>
         /// <param name="plane">Image plane to use as source data.</param>
         public void Add(ImagePlane plane)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (plane.Parent == null)
               throw new ArgumentNullException("plane.Parent");
            if (plane.Parent.IsDisposed)
               throw new ObjectDisposedException(plane.Parent.GetType().Name);

            // The native side copies the plane data into the training set and returns the new
            // image's handle.
            IntPtr result = MinosLib.NewMTSImageIndex(Parent.Handle, plane.Parent.Handle, plane.Plane);
            if (result == IntPtr.Zero)
               throw new OutOfMemoryException();

            // Linear search for the correct image object
            foreach (ImageInfo ii in this)
            {
               // The new image is found by its handle, and the event is raised with that wrapper.
               if (ii.nativeHandle_ == result)
               {
                  Parent.OnImageAdded(ii);
               }
            }
         }

         /// <summary>
         /// Remove a TrainingSet image from the collection.
         /// </summary>
         /// <param name="image">Image to remove.</param>
         /// <returns>True if successful, false otherwise.</returns>
         public bool Remove(ImageInfo image)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (image == null)
               throw new ArgumentNullException("image");
            // An image from another training set is not searched for and reports false.
            if (!Parent.Equals(image.parentMTS_))
               return false;

            // Linear search for the correct image object
            for (int i = 0; i < Count; ++i)
            {
               if (this[i].Equals(image))
               {
                  // Copy the event arguments and use the image again
                  ImageRemovedEventArgs args = new ImageRemovedEventArgs(image.Image);

                  MinosLib.RemoveMTSImage(image.nativeHandle_);

                  // Raised after the native removal, so handlers already see the reduced
                  // collection.
                  Parent.OnImageRemoved(args);

                  return true;
               }
            }

            return false;
         }

         /// <summary>
         /// Removes a TrainingSet image from the collection.
         /// </summary>
         /// <param name="index">Index of the image to remove.</param>
         public void RemoveAt(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            // Delegates to Remove, which looks the image up again by handle.
            Remove(this[index]);
         }
      }
      #endregion

      #region InstanceCollection
      /// <summary>
      /// Contains all instances in the training set.
      /// </summary>
      public class InstanceInfoCollection : TrainingSetObjectInfoCollection<TrainingSet, InstanceInfo>
      {
         /// <summary>
         /// Native handle of the collection parent.
         /// </summary>
         protected readonly IntPtr collectionParent_;
         /// <summary>
         /// Supplying the count and item callbacks lets one class enumerate the instances of the
         /// whole set, of one image or of one model.
         /// </summary>
         internal delegate int GetInstanceCountCallback(IntPtr handle);
         private readonly GetInstanceCountCallback getCount_;
         private readonly TrainingSetObject.GetNativeHandleCallback getNativeHandle_;

         internal InstanceInfoCollection(TrainingSet parent, IntPtr collectionParent, GetInstanceCountCallback getCount, TrainingSetObject.GetNativeHandleCallback getNativeHandle) :
            base(parent)
         {
            getCount_ = getCount;
            getNativeHandle_ = getNativeHandle;
            collectionParent_ = collectionParent;
         }

         internal InstanceInfoCollection(TrainingSet parent) :
            base(parent)
         {
            getCount_ = MinosLib.NumMTSInstances;
            getNativeHandle_ = MinosLib.MTSInstance;
            // The training set's handle is captured here. That is why Init must set handle_ before
            // building this collection.
            collectionParent_ = parent.Handle;
         }

         /// <summary>
         /// Determines the count of the collection
         /// </summary>
         protected override int GetCount()
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            return getCount_(collectionParent_);
         }

         /// <summary>
         /// Obtains an <see cref="InstanceInfo"/> object from the collection for a given index.
         /// </summary>
         /// <param name="index">Index of the <see cref="InstanceInfo"/> object to retrieve.</param>
         protected override InstanceInfo GetInfo(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            // The index is relative to collectionParent_, meaning the set, image or model this
            // collection was built for.
            return new InstanceInfo(Parent, collectionParent_, index, getNativeHandle_);
         }

         /// <summary>
         /// Gets the <see cref="InstanceInfo"/> object with index <paramref name="index"/>
         /// of the current collection.
         /// </summary>
         public InstanceInfo this[int index]
         {
            get { return GetInfo(index); }
         }

         /// <summary>
         /// Remove training set instance from collection.
         /// </summary>
         /// <param name="instance">Instance to remove.</param>
         /// <returns>True if successful, false otherwise.</returns>
         public bool Remove(InstanceInfo instance)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (instance == null)
               throw new ArgumentNullException("instance");

            // An instance from another training set is not searched for and reports false.
            if (!Parent.Equals(instance.parentMTS_))
               return false;

            // Linear search for the correct instance object
            for (int i = 0; i < Count; ++i)
            {
               if (this[i].Equals(instance))
               {
                  // Copy the event arguments and use the instance again
                  InstanceRemovedEventArgs args = new InstanceRemovedEventArgs(instance);

                  MinosLib.RemoveMTSInstance(instance.nativeHandle_);

                  // Every live ModelInfo of this set listens for this event and drops its cached image.
                  Parent.OnInstanceRemoved(args);

                  return true;
               }
            }

            return false;
         }

         /// <summary>
         /// Removes a training set instance from the collection.
         /// </summary>
         /// <param name="index">Index of the instance to remove.</param>
         public void Remove(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            Remove(this[index]);
         }
      }

      /// <summary>
      /// Implementation of the <see cref="InstanceInfoCollection"/> class for image instances.
      /// </summary>
      public sealed class ImageInstanceInfoCollection : InstanceInfoCollection
      {
         /// <summary>
         /// Ctor.
         /// </summary>
         public ImageInstanceInfoCollection(TrainingSet parent, IntPtr collectionParent) :
            base(parent, collectionParent, MinosLib.NumMTSImageInstances, MinosLib.MTSImageInstance)
         {}

         /// <summary>
         /// Add a new instance of a model trained in the training set to
         /// the training set.
         /// </summary>
         /// <param name="name">The name of the model for which to add an
         /// instance.</param>
         /// <param name="askForce">If set to true, the add function checks whether the
         /// position of <paramref name="location"/> is worthy of creating
         /// a new instance, even if a perfectly correlating instance has already
         /// been found.</param>
         /// <param name="location">Position at which to add the instance.
         /// If a better position within the expectation radius is found, this parameter
         /// returns the new position for the instance.</param>
         /// <returns>
         /// If successful, the new instance is returned. If for some reason the
         /// function fails, an <see cref="InvalidOperationException"/> is thrown.
         /// </returns>
         public InstanceInfo Add(string name, bool askForce, ref Point2Dd location)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (name == null)
               throw new ArgumentNullException("name");
            // The model must already exist, looked up by exact name with a linear scan over all
            // models.
            if (!Parent.Models.Contains(name))
               throw new InvalidOperationException(
                  String.Format(Properties.Messages.Unavailable, "Model", "Training Set"));

            // The native call may move the position to a better match within the expectation
            // radius, so it works on copies of the coordinates.
            double dX = location.X;
            double dY = location.Y;

            IntPtr instance = IntPtr.Zero;

            if (!StringUtilities.UnmanagedStringCall(
                  () => MinosLib.NewMTSInstanceW(collectionParent_, name, askForce, ref dX, ref dY, out instance),
                  () => MinosLib.NewMTSInstance(collectionParent_, name, askForce, ref dX, ref dY, out instance))
                || instance == IntPtr.Zero)
               throw new InvalidOperationException(String.Format(Properties.Messages.AddSampleFailure, location, name));

            InstanceInfo result = null;
            // Only this image's instances are scanned for the wrapper whose handle the native call
            // returned.
            foreach (InstanceInfo ii in this)
            {
               if (ii.nativeHandle_ == instance)
                  result = ii;
            }

            Parent.OnInstanceAdded(result);

            return result;
         }

         /// <summary>
         /// Add a new instance of a model trained in the training set to the training set.
         /// The adding process will not throw an exception, but indicates with a return
         /// value of null that the instance could not be trained.
         /// </summary>
         /// <param name="name">The name of the model for which to add an instance.</param>
         /// <param name="askForce">If set to true, the add function checks whether the
         /// position of <paramref name="location"/> is worthy of creating
         /// a new instance, even if a perfectly correlating instance has already
         /// been found.</param>
         /// <param name="location">Position at which to add the instance. If a better position
         /// within the expectation radius is found, this parameter returns the new position
         /// for the instance.</param>
         /// <returns>
         /// If successful, the new instance is returned. If for some reason the function fails,
         /// <c>null</c> is reported.
         /// </returns>
         public InstanceInfo TryAdd(string name, bool askForce, ref Point2Dd location)
         {
            try
            {
               // Every exception is turned into null, including those for a disposed set, a null
               // name or an unknown model.
               return Add(name, askForce, ref location);
            }
            catch (Exception)
            {
               return null;
            }
         }
      }

      /// <summary>
      /// Implementation of the <see cref="InstanceInfoCollection"/> class for <see cref="ModelInfo"/> objects.
      /// </summary>
      public sealed class ModelInstanceInfoCollection : InstanceInfoCollection
      {
         /// <summary>
         /// Ctor.
         /// </summary>
         public ModelInstanceInfoCollection(TrainingSet parent, IntPtr collectionParent) :
            base(parent, collectionParent, MinosLib.NumMTSModelInstances, MinosLib.MTSModelInstance)
         {}
      }
      #endregion

      #region ModelInfoCollection
      /// <summary>
      /// Contains all model infos in the training set.
      /// </summary>
      public sealed class ModelInfoCollection : TrainingSetObjectInfoCollection<TrainingSet, ModelInfo>
      {
         internal ModelInfoCollection(TrainingSet parent) :
            base(parent)
         {}

         /// <summary>
         /// Determines the count of the collection
         /// </summary>
         protected override int GetCount()
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            return MinosLib.NumMTSModels(Parent.Handle);
         }

         /// <summary>
         /// Obtains an <see cref="ModelInfo"/> object from the collection for a given index.
         /// </summary>
         /// <param name="index">Index of the <see cref="ModelInfo"/> object to retrieve.</param>
         protected override ModelInfo GetInfo(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            return new ModelInfo(Parent, index);
         }

         /// <summary>
         /// Gets the <see cref="ModelInfo"/> object with index <paramref name="index"/>
         /// of the current collection.
         /// </summary>
         public ModelInfo this[int index]
         {
            get { return GetInfo(index); }
         }

         /// <summary>
         /// Gets the <see cref="ModelInfo"/> object with name <paramref name="name"/>
         /// of the current collection.
         /// </summary>
         /// <exception cref="IndexOutOfRangeException">Throws when model with $name wasn't found in collection</exception>
         public ModelInfo this[string name]
         {
            get
            {
               foreach (ModelInfo model in this)
               {
                  // Names are compared with ordinal, case-sensitive string equality, and the first
                  // match wins.
                  if (model.Name == name)
                  {
                     return model;
                  }
               }
               throw new IndexOutOfRangeException(Properties.Messages.ValueNotFound);
            }
         }

         /// <summary>
         /// Tests whether the collection has a model with name <paramref name="name"/>
         /// </summary>
         /// <param name="name">Name of the model to test.</param>
         /// <returns>True if a model with name <paramref name="name"/> is contained,
         /// false otherwise.</returns>
         public bool Contains(string name)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            // A null name is never contained, so this returns false rather than throwing.
            if (name == null)
               return false;

            for (int i = 0; i < Count; ++i)
               if (this[i].Name == name)
                  return true;

            return false;
         }

         /// <summary>
         /// Generates a new model from image <paramref name="image"/> with name <paramref name="name"/>.
         /// The model will have its origin at <paramref name="location"/> on the image.
         /// </summary>
         /// <param name="image">Image from which to generate the model.</param>
         /// <param name="name">Name of the new model.</param>
         /// <param name="location">Location of the origin of the model within <paramref name="image"/>.</param>
         /// <param name="featureWindow">Feature window of the new model.</param>
         /// <exception cref="ArgumentException">Thrown if any of the given parameters is invalid.</exception>
         /// <exception cref="ArgumentNullException">Thrown if any of the given reference parameters is <c>null</c>.</exception>
         public void Add(ImageInfo image, string name, Point2D location, Rect featureWindow)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (image == null)
               throw new ArgumentNullException("image");
            if (name == null)
               throw new ArgumentNullException("name");
            if (!Parent.Equals(image.parentMTS_))
               throw new InvalidOperationException(
                  string.Format(Properties.Messages.CrossTrainingSetReference, "Training Set Image", "Model Collection"));
            // The native side needs a non-empty name to address the model later.
            if (name == String.Empty)
               throw new InvalidOperationException(
                  string.Format(Properties.Messages.EmptyString, "Model Name"));
            // The origin must lie inside the source image.
            if (!image.Image.Contains(location))
               throw new InvalidOperationException(
                  String.Format(Properties.Messages.OutsideExtractableRectangle, location, ""));

            IntPtr model = StringUtilities.UnmanagedStringCall(() => MinosLib.NewMTSModelW(image.nativeHandle_, name, location.X, location.Y, new Area2D(featureWindow)),
                                                               () => MinosLib.NewMTSModel(image.nativeHandle_, name, location.X, location.Y, new Area2D(featureWindow)));
            // A null handle means the model could not be extracted at this location with this
            // feature window.
            if (model == IntPtr.Zero)
               throw new InvalidOperationException(String.Format(Properties.Messages.OutsideExtractableRectangle, location, ""));

            // Linear search for the correct ModelInfo object
            foreach (ModelInfo mi in Parent.Models)
            {
               // The new model is found by its handle, and the event is raised once for it.
               if (mi.nativeHandle_ == model)
               {
                  Parent.OnModelAdded(mi);
                  break;
               }
            }
         }

         /// <summary>
         /// Removes a model from the training set.
         /// </summary>
         /// <param name="model"><c>ModelInfo</c> object to remove.</param>
         /// <returns>True if successful, false otherwise.</returns>
         /// <exception cref="ArgumentNullException">Thrown if <paramref name="model"/> is <c>null</c>.</exception>
         public bool Remove(ModelInfo model)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (model == null)
               throw new ArgumentNullException("model");

            // A model from another training set is not searched for and reports false.
            if (!Parent.Equals(model.parentMTS_))
               return false;

            // Linear search for the correct ModelInfo object
            for (int i = 0; i < Count; ++i)
            {
               if (this[i].Equals(model))
               {
                  // Copy the event arguments and use the model again
                  ModelRemovedEventArgs args = new ModelRemovedEventArgs(model);

                  MinosLib.RemoveMTSModel(model.nativeHandle_);

                  // Raised after the native removal, so handlers see the reduced collection.
                  Parent.OnModelRemoved(args);

                  return true;
               }
            }

            return false;
         }

         /// <summary>
         /// Removes a model from the training set.
         /// </summary>
         /// <param name="index">Index of the model to remove.</param>
         public void Remove(int index)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));
            if (index < 0 || index >= Count)
               throw new ArgumentOutOfRangeException("index",
                  String.Format(Properties.Messages.ValueOutOfRange, 0, index, Count));

            Remove(this[index]);
         }

         /// <summary>
         /// Sets the origin advance vector used for the next generated models to be
         /// created out of the results of a consistency check.
         /// </summary>
         /// <param name="vec">The vector to set as advance vector.</param>
         public void SetGlobalAdvanceVector(Point2Dd vec)
         {
            if (Parent.IsDisposed)
               throw new ObjectDisposedException(String.Format(Properties.Messages.GenericObjectDisposed, typeof(TrainingSet).Name));

            MinosNativeCall.EnsureSuccess(MinosLib.SetMTSGlobalAdvance(Parent.Handle, true, vec.X, vec.Y));
         }
      }
      #endregion
   }
}
