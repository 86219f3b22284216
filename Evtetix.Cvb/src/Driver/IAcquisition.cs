using System;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Driver
{
    /// <summary>
    /// Image acquisition of a <see cref="Stream"/>: snapshots, waits and observers.
    /// </summary>
    public interface IAcquisition : IObservable<StreamImage>
    {
        StreamImage GetSnapshot();

        StreamImage GetTimedSnapshot(UsTimeSpan timeSpan, out WaitStatus status);

        StreamImage Wait(out WaitStatus status);

        StreamImage WaitFor(UsTimeSpan timeSpan, out WaitStatus status);
    }
}
