namespace Evtetix.Cvb.Polimago.Training
{
    using System;

    /// <summary>
    /// Base class for classification predictor factory progress report event arguments. 
    /// </summary>
    public abstract class ProgressReportEventArgsBase : EventArgs
    {
        /// <summary>
        /// The ID comes from the native progress callback. Handlers use it to match start, progress
        /// and end reports of the same run.
        /// </summary>
        internal ProgressReportEventArgsBase(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Identifier of progress report.
        /// <br />
        /// To distinguish between progress reports when multiple factories are used simultaneously on separate threads.
        /// </summary>
        public int ID { get; private set; }
    }

    /// <summary>
    /// Start Progress Report Event Arguments
    /// </summary>
    /// <seealso cref="ProgressReportEventArgsBase" />
    public class StartProgressReportEventArgs : ProgressReportEventArgsBase
    {
        internal StartProgressReportEventArgs(int id, string caption, int steps)
            : base(id)
        {
            Caption = caption;
            // The step count is passed through exactly as the native side reports it, with no
            // check.
            TotalSteps = steps;
        }

        /// <summary>
        /// Caption header of new progress report.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// Total number of steps for training classifier.
        /// </summary>
        public int TotalSteps { get; private set; }
    }

    /// <summary>
    /// Progress Report Event Arguments
    /// </summary>
    /// <seealso cref="ProgressReportEventArgsBase" />
    public class ProgressReportEventArgs : ProgressReportEventArgsBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressReportEventArgs"/> class.
        /// </summary>
        /// <param name="id">The identifier of progress report.</param>
        public ProgressReportEventArgs(int id)
            : base(id)
        {
            // Defaults to true, so training goes on when no handler is attached or a handler
            // leaves it alone. Setting it to false is the value returned to native code to ask for
            // cancellation.
            Continue = true;
        }

        /// <summary>
        /// Progress state.
        /// </summary>
        public bool Continue { get; set; }
    }

    /// <summary>
    /// End Progress Report Event Arguments
    /// </summary>
    /// <seealso cref="ProgressReportEventArgsBase" />
    public class EndProgressReportEventArgs : ProgressReportEventArgsBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndProgressReportEventArgs"/> class.
        /// </summary>
        /// <param name="id">The identifier of progress report.</param>
        public EndProgressReportEventArgs(int id)
            : base(id)
        {
        }
    }    
}
