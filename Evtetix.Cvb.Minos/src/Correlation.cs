namespace Evtetix.Cvb.Minos {
    using System;
    using Evtetix.Cvb.Minos.Properties;
    using Evtetix.Cvb.Runtime.InteropServices;
    
    /// <summary>
    /// Static class with helper routines for correlation.
    /// </summary>
    public static class Correlation {
        /// <summary>
        /// Fixed limit passed unchanged to every native multi-hit correlation search made here.
        /// </summary>
        private const int CorrelationMaxSearch = 32767;

        /// <summary>
        /// Name of the search result.
        /// </summary>
        private static readonly string CorrelationResultId = "[correlation]";
        
        #region Search

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.ImagePlane"/> (AOI) with a <see cref="Evtetix.Cvb.ImagePlane"/> (template). Returns all hits with confidence >= threshold and includes hits that were found in steps of given density and overlapping searches.
        /// </summary>
        /// <param name="plane">Plane where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="aoi">AOI to search in.</param>
        /// <param name="threshold">Minimum confidence of matches that we want to get returned. Unit is percent of 1.</param>
        /// <param name="radius">Radial distance within which two matches can not reside. Any match that comes within radius of a better match is discarded. Unit is pixels.</param>
        /// <returns>An array of all the hits.</returns>
        public static SearchResult[] SearchAll(ImagePlane plane, ImagePlane template, double density, Area2D aoi, double threshold, int radius) {
            if(plane.Parent == null) {
                throw new ArgumentNullException("image");
            }
            if(template.Parent == null) {
                throw new ArgumentNullException("template");
            }
            if(plane.Parent.IsDisposed || template.Parent.IsDisposed) {
                throw new ObjectDisposedException(String.Format(Messages.GenericObjectDisposed, typeof(Image).Name));
            }
            // Density must lie in 0..1. It is sent to the native search as an integer in
            // thousandths: 0.25 becomes 250 and 1.0 becomes 1000, with any finer fraction
            // truncated.
            if(density < 0.0 || density > 1.0) {
                throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 0.0, density, 1.0));
            }
            // Threshold is a confidence between 0 and 1. Hits whose confidence is below it are not
            // returned.
            if(threshold < 0.0 || threshold > 1.0) {
                throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 0.0, threshold, 1.0));
            }
            // A radius of 0 is accepted. Negative radii are rejected before any native call is
            // made.
            if(radius < 0) {
                throw new ArgumentOutOfRangeException(String.Format(Messages.UnsupportedValue, radius, ">= 0"));
            }

            IntPtr resultHandle;
            // The native call fills resultHandle with a result list. The next line converts that
            // list and releases it (releaseNativeResults is true), so this method never holds
            // native results after returning.
            MinosLib.OptCorrelations(plane.Parent.Handle, template.Parent.Handle, plane.Plane, template.Plane, (int)(density * 1000.0), aoi, threshold, radius, CorrelationMaxSearch, null, IntPtr.Zero, out resultHandle);
            SearchResult[] results = SearchResult.CreateResultListFromNativeResults(ref resultHandle, true);
            // Every hit gets the same fixed name, replacing whatever name the native list
            // reported. Assigning through results[i] changes the array element in place; going
            // through a foreach copy of the struct would have no effect.
            for(int i = 0; i < results.Length; i++) {
                results[i].Name = CorrelationResultId;
            }
            return results;
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.ImagePlane"/> (AOI) with a <see cref="Evtetix.Cvb.ImagePlane"/> (template). Returns all hits with confidence >= threshold and includes hits that were found in steps of given density and overlapping searches.
        /// </summary>
        /// <param name="plane">Plane where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="threshold">Minimum confidence of matches that we want to get returned. Unit is percent of 1.</param>
        /// <param name="radius">Radial distance within which two matches can not reside. Any match that comes within radius of a better match is discarded. Unit is pixels.</param>
        /// <returns>An array of all the hits.</returns>
        public static SearchResult[] SearchAll(ImagePlane plane, ImagePlane template, double density, double threshold, int radius) {
            // Without an AOI, the search covers the full bounds of the plane's parent image.
            return SearchAll(plane, template, density, new Area2D(plane.Parent.Bounds), threshold, radius);
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.Image"/> (AOI) with a <see cref="Evtetix.Cvb.Image"/> (template). Returns all hits with confidence >= threshold and includes hits that were found in steps of given density and overlapping searches.
        /// </summary>
        /// <param name="image">Camera image where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="threshold">Minimum confidence of matches that we want to get returned. Unit is percent of 1.</param>
        /// <param name="radius">Radial distance within which two matches can not reside. Any match that comes within radius of a better match is discarded. Unit is pixels.</param>
        /// <returns>An array of all the hits.</returns>
        /// <remarks>If one of the images have more than one plane, the search result will be calculated based on the first plane.</remarks>
        public static SearchResult[] SearchAll(Image image, Image template, double density, double threshold, int radius) {
            // Only plane 0 of each image takes part. Any other planes are ignored.
            return SearchAll(image.Planes[0], template.Planes[0], density, threshold, radius);
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.Image"/> (AOI) with a <see cref="Evtetix.Cvb.Image"/> (template). Returns all hits with confidence >= threshold and includes hits that were found in steps of given density and overlapping searches.
        /// </summary>
        /// <param name="image">Camera image where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="aoi">AOI to search in.</param>
        /// <param name="threshold">Minimum confidence of matches that we want to get returned. Unit is percent of 1.</param>
        /// <param name="radius">Radial distance within which two matches can not reside. Any match that comes within radius of a better match is discarded. Unit is pixels.</param>
        /// <returns>An array of all the hits.</returns>
        /// <remarks>If one of the images have more than one plane, the search result will be calculated based on the first plane.</remarks>
        public static SearchResult[] SearchAll(Image image, Image template, double density, Area2D aoi, double threshold, int radius) {
            // Only plane 0 of each image takes part. Any other planes are ignored.
            return SearchAll(image.Planes[0], template.Planes[0], density, aoi, threshold, radius);
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.ImagePlane"/> (AOI) with a <see cref="Evtetix.Cvb.ImagePlane"/> (template). Returns the hit with the highest confidence.
        /// </summary>
        /// <param name="plane">Plane where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="aoi">AOI to search in.</param>
        /// <returns>The search result.</returns>
        public static SearchResult Search(ImagePlane plane, ImagePlane template, double density, Area2D aoi) {
            // These are the same checks SearchAll makes, except that threshold and radius do not
            // apply to a single best-hit search.
            if(plane.Parent == null) {
                throw new ArgumentNullException("image");
            }
            if(template.Parent == null) {
                throw new ArgumentNullException("template");
            }
            if(plane.Parent.IsDisposed || template.Parent.IsDisposed) {
                throw new ObjectDisposedException(String.Format(Messages.GenericObjectDisposed, typeof(Image).Name));
            }
            if(density < 0.0 || density > 1.0) {
                throw new ArgumentOutOfRangeException(String.Format(Messages.ValueOutOfRange, 0.0, density, 1.0));
            }

            double quality = 0.0;
            double posy = 0.0, posx = 0.0;
            // Density is scaled to thousandths in the same way as SearchAll, so 0.5 is sent as
            // 500.
            MinosLib.OptCorrelation(plane.Parent.Handle, template.Parent.Handle, plane.Plane, template.Plane, (int)(density * 1000.0), aoi, true, out quality, out posx, out posy);
            // A quality of exactly 0.0 is taken to mean nothing was found, and the shared Empty
            // result is returned instead of a hit at the reported position.
            if(quality == 0.0) {
                return SearchResult.Empty;
            } else {
                // The single best hit carries the fixed correlation name. Its advance vector is
                // always (0, 0), because the native call returns no such vector.
                return new SearchResult(CorrelationResultId, quality, new Point2Dd(posx, posy), new Point2Dd(0, 0));
            }
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.Image"/> (AOI) with a <see cref="Evtetix.Cvb.Image"/> (template). Returns the hit with the highest confidence.
        /// </summary>
        /// <param name="image">Camera image where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <param name="aoi">AOI to search in.</param>
        /// <returns>The search result.</returns>
        /// <remarks>If one of the images have more than one plane, the search result will be calculated based on the first plane.</remarks>
        public static SearchResult Search(Image image, Image template, double density, Area2D aoi) {
            // Only plane 0 of each image is searched.
            return Search(image.Planes[0], template.Planes[0], density, aoi);
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.Image"/> (AOI) with a <see cref="Evtetix.Cvb.Image"/> (template). Returns the hit with the highest confidence.
        /// </summary>
        /// <param name="image">Camera image where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <returns>The search result.</returns>
        /// <remarks>If one of the images have more than one plane, the search result will be calculated based on the first plane.</remarks>
        public static SearchResult Search(Image image, Image template, double density) {
            // Only plane 0 of each image is searched, across the whole image.
            return Search(image.Planes[0], template.Planes[0], density);
        }

        /// <summary>
        /// Cross correlate a <see cref="Evtetix.Cvb.ImagePlane"/> (AOI) with a <see cref="Evtetix.Cvb.ImagePlane"/> (template). Returns the hit with the highest confidence.
        /// </summary>
        /// <param name="plane">Plane where the template is searched in.</param>
        /// <param name="template">Template to search for.</param>
        /// <param name="density">Search (sample) density in "thousands of pixels". So for high resolution images, 200 for a fast search, 100 (!) for exhaustive searches, etc.</param>
        /// <returns>The search result.</returns>
        public static SearchResult Search(ImagePlane plane, ImagePlane template, double density) {
            // Without an AOI, the search covers the full bounds of the plane's parent image.
            return Search(plane, template, density, new Area2D(plane.Parent.Bounds));
        }

        #endregion
    }
}
