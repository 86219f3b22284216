using System;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

using Evtetix.Cvb.Runtime.InteropServices;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Represents an acquisition stream that can be waited for. Each device has an arbitrary number of streams which
    /// sequentially generate <see cref="Composite">Composites</see> containing data acquired by the device.
    /// </summary>
    /// <remarks>
    /// <para>
    /// To process the generated <see cref="Composite">composites</see>, it is necessary to call either the <see cref="Wait()">Wait</see> or the <see cref="WaitFor(UsTimeSpan)">WaitFor</see>
    /// method to obtain the latest composite, and then use the
    /// <see cref="Image"/> or <see cref="ResultNodeList"/> instances provided by the composite.
    /// The <see cref="Wait()">Wait</see> method waits until a new composite is available (see also <see cref="WaiterList.Timeout">TimeOut</see> property for further information),
    /// whereas the <see cref="WaitFor(UsTimeSpan)">WaitFor</see> method optionally waits with a timeout.
    /// You have to call <see cref="Cvb.Composite.Release">composite.Release()</see> once the
    /// image or node list is not needed anymore.
    /// </para>
    /// </remarks>
    /// <example>
    /// This example shows how to synchronously acquire an image with a device.
    /// The driver used is the evtetix driver,
    /// which is included with CVB. Of course, you can use this example with any other driver.
    /// <code lang="cs">
    /// class Program
    /// {
    ///    static void Main(string[] args)
    ///    {
    ///         // select the driver to work with.
    ///         var driver = new Driver("StMcvbGigE");
    ///  
    ///         // open the first camera on afterwards via its DisplayName
    ///         var device = driver.OpenFirstDevice();
    ///         device.Parameters["PixelFormat"].FromString("Mono8");
    ///
    ///         // Get a stream to work with; may vary depending on device used.
    ///         // Query the device information (see CVB programmer's guide for more)
    ///         // how to get a compatible stream.
    ///         // We're using the driver 'StMcvbGigE' here, because the Gige has one stream only.
    ///         var ds = device.Streams[0];
    ///
    ///         // grab an image
    ///         ds.Source = DataStreamSource.Grabber;
    ///         ds.Mode = DataStreamMode.Next;
    ///         var composite = ds.WaitFor(UsTimeSpan.FromSeconds(2)); // wait until one picture is taken.
    ///         using (var img = composite.Image) // just a shortcut to get access to the image
    ///         {
    ///             SaveImage("grabbed.png", img, 100);
    ///         }
    ///
    ///         // If the the stream contains further data (e.g. results), then release the composite.
    ///         composite.Release();
    ///     }
    ///    
    ///     static void SaveImage(string file, Image img, int quality)
    ///     {
    ///         // Create an empty file to have enough room to write the image data.
    ///         SystemInfo.RewriteZeroBytes(file, 1000000);
    ///  
    ///         // Create the file stream and store the image data.
    ///         var ext = Path.GetExtension(file);
    ///         using (var fs = new FileInfo(file).Create())
    ///         {
    ///             img.SaveToStream(fs, ext, (uint)quality, 0, 0, 0, true);
    ///         }
    ///     }
    ///}
    /// </code>
    /// </example>
    public class CompositeStream : CompositeStreamBase
    {
        /// <summary>
        /// This constructor is internal because the user should not instantiate this class manually.
        /// This object is obtained from the driver.
        /// </summary>
        /// <param name="device">The instance of the parent device</param>
        /// <param name="index">The index of the acquisition stream.</param>
        internal CompositeStream(Device device, int index)
            : base(device, index)
        {
        }


        /// <summary>
        /// This constructor is internal because the user should not instantiate this class manually.
        /// This object is obtained from the driver.
        /// </summary>
        internal CompositeStream(IntPtr handle)
            : base(handle)
        {
        }


        #region Waiting

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <returns>
        /// The freshly generated composite or <b>null</b> (no reference is created in this case).
        /// </returns>
        public Composite WaitFor(UsTimeSpan timeout, out WaitStatus waitStatus)
        {
            // waitStatus is filled by the wait itself, and only Ok produces a composite.
            var compositeHandle = WaitForNextComposite(timeout, out waitStatus);
            if (waitStatus == WaitStatus.Ok)
            {
                // With ShareObject.No the composite takes over the reference the wait returned
                // instead of adding another one.
                var cpst = Composite.FromHandle(compositeHandle, ShareObject.No);
                // The composite is returned through RegisterComposite, not directly.
                return RegisterComposite(cpst);
            }
            // For any other status no Composite object is created, so the caller has nothing to
            // release.
            return null;
        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <returns>
        /// The freshly generated composite.
        /// </returns>
        /// <exception cref="TimeOutException">
        /// Exception thrown if a timeout occurred.
        /// </exception>
        /// <exception cref="BreakException">
        /// Exception thrown if the wait operation was aborted.
        /// </exception>
        /// <exception cref="NoMoreBufferException">
        /// Exception thrown if no more buffer are left for acquisition.
        /// </exception>
        ///
        /// <exception cref="CvbException">
        /// Exception thrown if any other kind of error occurred.
        /// </exception> 
        public Composite WaitFor(UsTimeSpan timeout)
        {
            WaitStatus waitStatus;
            var Composite = WaitFor(timeout, out waitStatus);
            // A non-Ok status goes to ThrowOnNonOkWaitStatus with the parent's DebugLocator, or an
            // empty string when there is no parent device.
            ThrowOnNonOkWaitStatus(waitStatus, Parent?.DebugLocator ?? "");

            return Composite;
        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <param name="nodeMaps">The node map buffer dictionary or null if not succeeded.</param>
        /// <returns>The composite or null if not succeeded.</returns>
        public Composite WaitFor(UsTimeSpan timeout, out WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
        {
            // nodeMaps is cleared first so that it stays null whenever no composite comes back.
            nodeMaps = null;
            var composite = WaitFor(timeout, out waitStatus);
            if (composite != null)
            {
                // The dictionary is built from the composite just received and passed through
                // RegisterBufferNodeMaps.
                nodeMaps = RegisterBufferNodeMaps(new BufferNodeMapDictionary(composite));
            }

            return composite;

        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="nodeMaps">The node map buffer dictionary.</param>
        /// <returns>The composite.</returns>
        /// <exception cref="TimeOutException">
        /// Exception thrown if a timeout occurred.
        /// </exception>
        /// <exception cref="BreakException">
        /// Exception thrown if the wait operation was aborted.
        /// </exception>
        /// <exception cref="NoMoreBufferException">
        /// Exception thrown if no more buffer are left for acquisition.
        /// </exception>
        ///
        /// <exception cref="CvbException">
        /// Exception thrown if any other kind of error occurred.
        /// </exception> 
        public Composite WaitFor(UsTimeSpan timeout, out NodeMapDictionary nodeMaps)
        {
            var composite = WaitFor(timeout);
            // The node maps are built after the wait, so they belong to this very composite.
            nodeMaps = RegisterBufferNodeMaps(new BufferNodeMapDictionary(composite));

            return composite;

        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <returns>
        /// The freshly generated composite or <b>null</b> (no reference is created in this case).
        /// </returns>
        public Composite WaitFor(UsTimeSpan timeout, CancellationToken token, out WaitStatus waitStatus)
        {
            // This behaves like WaitFor(timeout, out waitStatus), except that token can also end
            // the wait.
            var compositeHandle = WaitForNextComposite(timeout, token, out waitStatus);
            if (waitStatus == WaitStatus.Ok)
            {
                // With ShareObject.No the composite takes over the reference the wait returned.
                var cpst = Composite.FromHandle(compositeHandle, ShareObject.No);
                return RegisterComposite(cpst);
            }
            // For any status other than Ok, no Composite object is created.
            return null;
        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <returns>
        /// The freshly generated composite.
        /// </returns>
        /// <exception cref="TimeOutException">
        /// Exception thrown if a timeout occurred.
        /// </exception>
        /// <exception cref="BreakException">
        /// Exception thrown if the wait operation was aborted.
        /// </exception>
        /// <exception cref="NoMoreBufferException">
        /// Exception thrown if no more buffer are left for acquisition.
        /// </exception>
        ///
        /// <exception cref="CvbException">
        /// Exception thrown if any other kind of error occurred.
        /// </exception> 
        public Composite WaitFor(UsTimeSpan timeout, CancellationToken token)
        {
            WaitStatus waitStatus;
            var Composite = WaitFor(timeout, token, out waitStatus);
            // A non-Ok status is handed to ThrowOnNonOkWaitStatus, with an empty locator when
            // there is no parent device.
            ThrowOnNonOkWaitStatus(waitStatus, Parent?.DebugLocator ?? "");

            return Composite;
        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <param name="nodeMaps">The node map buffer dictionary or null if not succeeded.</param>
        /// <returns>The composite or null if not succeeded.</returns>
        public Composite WaitFor(UsTimeSpan timeout, CancellationToken token, out WaitStatus waitStatus, out NodeMapDictionary nodeMaps)
        {
            // nodeMaps is cleared first so that it stays null when the wait yields no composite.
            nodeMaps = null;
            var composite = WaitFor(timeout, token, out waitStatus);
            if (composite != null)
            {
                // The node maps are built from the composite just received.
                nodeMaps = RegisterBufferNodeMaps(new BufferNodeMapDictionary(composite));
            }

            return composite;

        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <param name="nodeMaps">The node map buffer dictionary or null if not succeeded.</param>
        /// <returns>The composite or null if not succeeded.</returns>
        public Composite WaitFor(UsTimeSpan timeout, CancellationToken token, out NodeMapDictionary nodeMaps)
        {
            // nodeMaps is cleared first so that it stays null when no composite comes back.
            nodeMaps = null;
            var composite = WaitFor(timeout, token);
            if (composite != null)
            {
                nodeMaps = RegisterBufferNodeMaps(new BufferNodeMapDictionary(composite));
            }

            return composite;

        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <returns>
        /// The freshly generated composite or <b>null</b> (no reference is created in this case).
        /// </returns>
        public Composite Wait(out WaitStatus waitStatus)
        {
            // INFINITY is passed here, as in the overloads without a status.
            return WaitFor(INFINITY, out waitStatus);
        }


        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <returns>
        /// The freshly generated composite or <b>null</b>.
        /// </returns>
        /// <exception cref="TimeOutException">
        /// Exception thrown if a timeout occurred.
        /// </exception>
        /// <exception cref="BreakException">
        /// Exception thrown if the wait operation was aborted.
        /// </exception>
        /// <exception cref="NoMoreBufferException">
        /// Exception thrown if no more buffer are left for acquisition.
        /// </exception>
        ///
        /// <exception cref="CvbException">
        /// Exception thrown if any other kind of error occurred.
        /// </exception> 
        public Composite Wait()
        {
            // This is the same as WaitFor(INFINITY), including how a non-Ok status is reported.
            return WaitFor(INFINITY);
        }


        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <param name="waitStatus">The wait status indicating whether or not data could be retrieved.</param>
        /// <returns>
        /// The freshly generated composite or <b>null</b> (no reference is created in this case).
        /// </returns>
        public Composite Wait(CancellationToken token, out WaitStatus waitStatus)
        {
            // This uses INFINITY together with the token, so the token and the wait status decide
            // how the call ends.
            return WaitFor(INFINITY, token, out waitStatus);
        }

        /// <summary>
        /// Waits until the next composite is generated, a timeout occurs, or an error occurs.
        /// Please note that this method must not be called from within a composite event handler.
        /// Composites must be released with <see cref="Cvb.Composite.Release"/>
        /// after use in order to free resources.
        /// </summary>
        /// <param name="token">The <c>CancellationToken</c> which enables canceling the operation.</param>
        /// <returns>
        /// The freshly generated composite or <b>null</b>.
        /// </returns>
        /// <exception cref="TimeOutException">
        /// Exception thrown if a timeout occurred.
        /// </exception>
        /// <exception cref="BreakException">
        /// Exception thrown if the wait operation was aborted.
        /// </exception>
        /// <exception cref="NoMoreBufferException">
        /// Exception thrown if no more buffer are left for acquisition.
        /// </exception>
        ///
        /// <exception cref="CvbException">
        /// Exception thrown if any other kind of error occurred.
        /// </exception> 
        public Composite Wait(CancellationToken token)
        {
            // This is the same as WaitFor(INFINITY, token), including how a non-Ok status is
            // reported.
            return WaitFor(INFINITY, token);
        }

        #endregion

    }
}
