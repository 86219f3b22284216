using System;
using Evtetix.Cvb.Polimago.Properties;
using Evtetix.Cvb.Polimago.Training;
using System.Runtime.InteropServices;

namespace Evtetix.Cvb.Polimago.Testing
{
    /// <summary>
    /// Represents an abstract base class for factories that run predictor tests and report their progress.
    /// </summary>
    public abstract class TestResultFactory
    {
        /// <summary>
        /// The progress callbacks are stored in this field; keeping the struct referenced by the
        /// instance keeps its delegates alive while native code holds their pointers.
        /// </summary>
        internal TProgressDataInternal _progressData =
            // memset
            new TProgressDataInternal();

        internal IntPtr _progressDataPtr = IntPtr.Zero;

        #region ctors

        /// <summary>
        /// ctor.
        /// </summary>
        protected TestResultFactory()
        {
            // The lambdas drop the native context argument and forward only the id and step data
            // to the overridable handlers.
            _progressData.StartProgressReport = (x, id, caption, stepsTotal) => { OnStartProgressReport(id, caption, stepsTotal); };
            // Without a subscriber, cont stays true and the test continues; a handler setting
            // Continue to false asks native code to stop.
            _progressData.ProgressReport = (x, id) => { bool cont = true; OnProgressReport(id, ref cont); return cont; };
            _progressData.ReleaseProgressReport = (x, id) => { OnEndProgressReport(id); };

            // The struct has to be marshalled after the delegates are assigned, so the native copy
            // holds their function pointers.
            int size = Marshal.SizeOf<TProgressDataInternal>(_progressData);
            _progressDataPtr = Marshal.AllocHGlobal(size);
            // false: the new block is uninitialised, so there is nothing to destroy first.
            Marshal.StructureToPtr<TProgressDataInternal>(_progressData, _progressDataPtr, false);
        }

        /// <summary>
        /// The native block lives as long as the factory, and it is freed only when the factory is
        /// finalized.
        /// </summary>
        ~TestResultFactory()
        {
            if (_progressDataPtr != IntPtr.Zero)
            {
                // DestroyStructure frees any marshalled substructures before the block itself is
                // released.
                Marshal.DestroyStructure(_progressDataPtr, typeof(TProgressDataInternal));
                Marshal.FreeHGlobal(_progressDataPtr);
                // Resetting to zero keeps a second run of the cleanup from freeing the block
                // twice.
                _progressDataPtr = IntPtr.Zero;
            }
        }

        #endregion

        #region Progress Reporting

        /// <summary>
        /// Notifies subscribers that the test has now begun.
        /// </summary>
        public event EventHandler<StartProgressReportEventArgs> StartProgressReport;

        /// <summary>
        /// Notifies subscribers that the test has now begun.
        /// </summary>
        /// <param name="id">ID of the test. Always zero.</param>
        /// <param name="caption">optional textual information about which test etc.</param>
        /// <param name="stepsTotal">the total number of steps</param>
        protected virtual void OnStartProgressReport(int id, string caption, int stepsTotal)
        {
            if (StartProgressReport != null)
            {
                var ea = new StartProgressReportEventArgs(id, caption, stepsTotal);
                StartProgressReport(this, ea);
            }
        }

        /// <summary>
        /// Notifies subscribers that a single progress update has now been computed and passes
        /// information about the progress to the event handler where it can be docunented, visualized or logged.
        /// </summary>
        public event EventHandler<ProgressReportEventArgs> ProgressReport;

        /// <summary>
        /// Notifies subscribers that a single progress update has now been computed and passes
        /// information about the progress to the event handler where it can be docunented, visualized or logged.
        /// </summary>
        /// <param name="id">ID of the test. Always zero.</param>
        /// <param name="retval">receives whether the test should continue</param>
        protected virtual void OnProgressReport(int id, ref bool retval)
        {
            // The args are created even without subscribers, so the default Continue value is
            // always returned.
            var ea = new ProgressReportEventArgs(id);
            if (ProgressReport != null)
            {
                ProgressReport(this, ea);
            }
            retval = ea.Continue;
        }

        /// <summary>
        /// Notifies subscribers that the test has now completed.
        /// </summary>
        public event EventHandler<EndProgressReportEventArgs> EndProgressReport;

        /// <summary>
        /// Notifies subscribers that the test has now completed.
        /// </summary>
        /// <param name="id">ID of the test. Always zero.</param>
        protected virtual void OnEndProgressReport(int id)
        {
            if (EndProgressReport != null)
            {
                var ea = new EndProgressReportEventArgs(id);
                EndProgressReport(this, ea);
            }
        }

        #endregion
    }
}
