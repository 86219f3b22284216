using System;
using System.Diagnostics.Contracts;
using System.IO;

using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb
{
	using Properties;

	/// <summary>
	/// Represents an image stored in a file.
	/// </summary>
	public class FileImage : Image
	{
		/// <summary>
		/// Creates a new image from the file by the specified file name
		/// </summary>
		/// <param name="fileName">The name of the file containing an image</param>
		/// <exception cref="ArgumentNullException">Image file name is null.</exception>
		/// <exception cref="ArgumentException">Image file name is empty or contains invalid characters.</exception>
		/// <exception cref="FileNotFoundException">Image file with name <paramref name="fileName"/> not found.</exception>
		/// <exception cref="FileLoadException">File <paramref name="fileName"/> could not be loaded</exception>
		public FileImage(string fileName)
			: base(LoadImageAsHandle(ref fileName))
		{
			// fileName was rewritten by ref, so FileName holds the expanded and, if rooted, full
			// path rather than the caller's text.
			FileName = fileName;
		}

		private static IntPtr LoadImageAsHandle(ref string fileName)
		{
			// expand environment variables, this affects fileName even if it would not produce a valid path
			fileName = Environment.ExpandEnvironmentVariables(fileName);

			// normalize rooted paths, treats several anomalous paths as absolute
			// though they might not be treated as such by exposed LoadImageFile and DriverLib
			if (Path.IsPathRooted(fileName))
			{
				// Only rooted paths are normalized. Relative paths stay relative to the current
				// directory.
				fileName = Path.GetFullPath(fileName);
			}

			IntPtr hImage = IntPtr.Zero;

			// Native loading shares one lock with the device factory, so loads never run alongside
			// other code holding that lock.
			lock (DeviceFactory.LockAnchor)
			{
				// A lambda cannot capture a ref parameter, so the calls use a local copy.
				string fileNameTmp = fileName;

				StringUtilities.UnmanagedStringCall(
					() => ImgLib.LoadImageFileW(fileNameTmp, out hImage), // first try W string
					() => ImgLib.LoadImageFile(fileNameTmp, out hImage)   // milder: again as A-string to keep corrupted filenames alive
				);
			}

			// A zero handle is reported as FileNotFoundException when the file does not exist, and
			// as FileLoadException otherwise.
			if (hImage == IntPtr.Zero)
			{
				if (!File.Exists(fileName))
				{
					throw new FileNotFoundException(
						string.Format(Messages.FileNotFound, "Image", fileName), fileName);
				}

				// real loading error
				throw new FileLoadException(
					string.Format(Messages.LoadFailure, "Image", fileName), fileName);
			}

			// A handle that supports grabbing is rejected. It is released under the same lock
			// before throwing, so the loaded object is not kept.
			if (DriverLib.CanGrabber(hImage))
			{
				// unsuitable load succeeded
				lock (DeviceFactory.LockAnchor)
				{
					ImgLib.ReleaseObject(ref hImage);
				}
				throw new FileLoadException(
					string.Format(Messages.LoadFailure, "Image", fileName), fileName);
			}

			return hImage;
		}

		/// <summary>
		/// Gets the file name being used when constructing this instance.
		/// </summary>
		public string FileName { get; private set; }
	}
}
