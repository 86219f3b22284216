using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Runtime.InteropServices;
using System;
using System.Linq;

namespace Evtetix.Cvb.Polimago
{
    /// <summary>
    /// Base class for classification, regression and search predictors.
    /// </summary>
    public abstract class PredictorBase : PolimagoFactoryCreatedObject
    {
        internal PredictorBase(IntPtr handle)
            :
            base(handle)
        {
        }

        /// <summary>
        /// Returns the granularity corresponding to a given feature resolution.
        /// </summary>
        public static int GetGranularity(string preproCode)
        {
            // Static, so no model is needed, only the preprocessing code string.
            return PolimagoLib.PMGetGranularity(preproCode);
        }

        /// <summary>
        /// Verify compatibility of the Polimago object with the given image.
        /// Throws an exception if the given image does not comply with the given model.
        /// In such a case, the input image must be changed (e.g. using the Inspection) model.
        /// </summary>
        /// <param name="img">The image to be seached in.</param>
        protected void VerifyCompatibility(Image img)
        {
            // The plane count must match exactly, neither more nor fewer.
            if (img.Planes.Count != ImagePlanes)
                throw new ArgumentException(Messages.ImageIncompatible, "img");

            // The image must be at least as large as the feature window in both directions.
            if (img.Width < FeatureWindowExtent.Width || img.Height < FeatureWindowExtent.Height)
                throw new ArgumentException(Messages.ImageIncompatible, "img");
        }

        /// <summary>
        /// Verify compatibility of the Polimago object with the given image at a given position.
        /// Throws an exception if the given image does not comply with the given model.
        /// In such a case, the input image must be changed (e.g. using the Inspection) model.
        /// </summary>
        /// <param name="img">The image to be seached in.</param>
        /// <param name="pos">The center position where the object should be extracted from the image.</param>
        protected void VerifyCompatibility(Image img, Point2D pos)
        {
            VerifyCompatibility(img);

            // Left and Top are taken by absolute value as the window's reach before the position.
            // Example: Left = -16 and Right = 16 on an image 100 pixels wide allow X from 16 to
            // 83, because 84 + 16 reaches the width.
            if (pos.X < Math.Abs(FeatureWindowExtent.Left) || pos.Y < Math.Abs(FeatureWindowExtent.Top))
                throw new ArgumentException(Messages.InvalidPosition, "pos");

            if (pos.X + FeatureWindowExtent.Right >= img.Width || pos.Y + FeatureWindowExtent.Bottom >= img.Height)
                throw new ArgumentException(Messages.InvalidPosition, "pos");
        }

        /// <summary>
        /// Determine whether this Polimago object can safely inspect the given image region.
        /// </summary>
        /// <param name="img">The image to be inspected.</param>
        /// <param name="pos">The position (an object's center of gravity for instance) in the image to be inspected.</param>
        /// <returns>True if the image can safely be inspected with the given ROI, false otherwise.</returns>
        public bool IsCompatible(Image img, Point2D pos)
        {
            // Any exception, not only the argument checks, is turned into false.
            try
            {
                VerifyCompatibility(img, pos);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Determine whether this Polimago object can safely inspect the given image region.
        /// </summary>
        /// <param name="img">The image to be inspected.</param>
        /// <returns>True if the image can safely be inspected with the given ROI, false otherwise.</returns>
        public bool IsCompatible(Image img)
        {
            try
            {
                VerifyCompatibility(img);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
