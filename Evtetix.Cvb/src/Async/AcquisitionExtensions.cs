using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Utilities;

namespace Evtetix.Cvb.Async
{
    public static class AcquisitionExtensions
    {
        /// <summary>
        /// Gets a snapshot image asynchronously.
        /// </summary>
        /// <param name="acq">The IAcquisition instance.</param>
        /// <returns>The snapshot.</returns>
        public static Task<StreamImage> GetSnapshotAsync(this IAcquisition acq)
        {
            return RunAsync(() => acq.GetSnapshot());
        }

        /// <summary>
        /// Wait up to special timeout for a snapshot image.
        /// </summary>
        /// <param name="acq">The IAcquisition instance.</param>
        /// <param name="timeSpan">The time to wait for the image.</param>
        /// <returns>The snapshot image.</returns>
        public static Task<StreamImage> GetTimedSnapshotAsync(this IAcquisition acq, UsTimeSpan timeSpan)
        {
            return RunAsync(cancelled =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return acq.GetTimedSnapshot(timeSpan, out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }

        /// <summary>
        /// Waits until new image data is available on a PC-controlled
        /// stream configuration.
        /// </summary>
        /// <param name="acq">The IAcquisition instance.</param>
        /// <returns>The StreamImage.</returns>
        public static Task<StreamImage> WaitAsync(this IAcquisition acq)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return acq.Wait(out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }
        
        /// <summary>
        /// Waits until the next image is available.
        /// </summary>
        /// <param name="stream">The ImageStream instance.</param>
        /// <returns>The image buffer.</returns>

        public static Task<MultiPartImage> WaitAsync(this ImageStream stream)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return stream.Wait(out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }

        /// <summary>
        /// Waits until the next image is available.
        /// </summary>
        /// <param name="stream">The ImageStream instance.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The image buffer.</returns>
        public static Task<MultiPartImage> WaitAsync(this ImageStream stream, CancellationToken cancellationToken)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return stream.Wait(cancellationToken, out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }
        /// <summary>
        /// Waits until the next point cloud is available.
        /// </summary>
        /// <param name="stream">The PointCloudStream instance.</param>
        /// <returns>The point cloud instance.</returns>
        public static Task<PointCloud> WaitAsync(this PointCloudStream stream)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.Wait(out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits until the next point cloud is available.
        /// </summary>
        /// <param name="stream">The PointCloudStream instance.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The point cloud.</returns>
        public static Task<PointCloud> WaitAsync(this PointCloudStream stream, CancellationToken cancellationToken)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.Wait(cancellationToken, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits until the next composite image is available.
        /// </summary>
        /// <param name="stream">The CompositeStream instance.</param>
        /// <returns>The composite object.</returns>
        public static Task<Composite> WaitAsync(this CompositeStream stream)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.Wait(out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits until the next composite image is available.
        /// </summary>
        /// <param name="stream">The CompositeStream instance.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The composite object.</returns>
        public static Task<Composite> WaitAsync(this CompositeStream stream, CancellationToken cancellationToken)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.Wait(cancellationToken, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits specific time for a PC controlled stream.
        /// </summary>
        /// <param name="acq">The IAcquisition instance.</param>
        /// <param name="timeSpan">The timespan for each pull attempt.</param>
        /// <returns>The StreamImage.</returns>
        public static Task<StreamImage> WaitForAsync(this IAcquisition acq, UsTimeSpan timeSpan)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return acq.WaitFor(timeSpan, out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }

        /// <summary>
        /// Waits for the next image up to specific timeout.
        /// </summary>
        /// <param name="stream">The ImageStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <returns>The image buffer.</returns>
        public static Task<MultiPartImage> WaitForAsync(this ImageStream stream, UsTimeSpan timeout)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return stream.WaitFor(timeout, out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }

        /// <summary>
        /// Waits for the next image.
        /// </summary>
        /// <param name="stream">The ImageStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The image buffer.</returns>
        public static Task<MultiPartImage> WaitForAsync(this ImageStream stream, UsTimeSpan timeout, CancellationToken cancellationToken)
        {
            return RunAsync((cancelled) =>
            {
                WaitStatus status = WaitStatus.Ok;
                try
                {
                    return stream.WaitFor(timeout, cancellationToken, out status);
                }
                finally
                {
                    CancelOrThrowOn(status, cancelled);
                }
            });
        }
        /// <summary>
        /// Waits specific time for the next point cloud.
        /// </summary>
        /// <param name="stream">The PointCloudStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <returns>The point cloud.</returns>
        public static Task<PointCloud> WaitForAsync(this PointCloudStream stream, UsTimeSpan timeout)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.WaitFor(timeout, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits specific time for the next point cloud.
        /// </summary>
        /// <param name="stream">The PointCloudStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The point cloud.</returns>
        public static Task<PointCloud> WaitForAsync(this PointCloudStream stream, UsTimeSpan timeout, CancellationToken cancellationToken)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.WaitFor(timeout, cancellationToken, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits specific time for the next composite image.
        /// </summary>
        /// <param name="stream">The CompositeStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <returns>The composite object.</returns>
        public static Task<Composite> WaitForAsync(this CompositeStream stream, UsTimeSpan timeout)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.WaitFor(timeout, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Waits specific time for the next composite image.
        /// </summary>
        /// <param name="stream">The CompositeStream instance.</param>
        /// <param name="timeout">The time for waiting.</param>
        /// <param name="cancellationToken">User defined token. May be CancellationToken.None.</param>
        /// <returns>The composite object.</returns>
        public static Task<Composite> WaitForAsync(this CompositeStream stream, UsTimeSpan timeout, CancellationToken cancellationToken)
        {
            return RunAsync(
                (cancelled) =>
                {
                    WaitStatus status = WaitStatus.Ok;
                    try
                    {
                        return stream.WaitFor(timeout, cancellationToken, out status);
                    }
                    finally
                    {
                        CancelOrThrowOn(status, cancelled);
                    }
                });
        }

        /// <summary>
        /// Maps a wait status to the task outcome: Abort marks the task cancelled, Timeout becomes
        /// an exception, every other status is passed through as success.
        /// </summary>
        private static void CancelOrThrowOn(WaitStatus status, Ref<bool> cancel)
        {
            switch (status)
            {
            case WaitStatus.Ok:
                break;  // do nothing
            case WaitStatus.Abort:
                // Only flags cancellation here; RunAsync reads the flag after the action returns
                // and completes the task as cancelled.
                cancel.Value = true;
                break;
            case WaitStatus.Timeout:
                // Runs from a finally block, so this exception replaces the return value of the
                // wait call and faults the task.
                throw CvbException.FromCvbResult(ErrorCodes.Timeout, string.Format(Messages.AcquisitionError, "Wait"));
            default:
                break;  // do nothing
            }
        }

        #region Internal

        private static readonly AsyncManager Manager;

        static AcquisitionExtensions()
        {
            Manager = new AsyncManager();
        }

        /// <summary>
        /// Overload for actions that cannot report cancellation; the flag is ignored and stays
        /// false.
        /// </summary>
        private static Task<ImageType> RunAsync<ImageType>(Func<ImageType> action)
        {
            return RunAsync((_) => action());
        }

        /// <summary>
        /// Runs the blocking action on a manager worker thread and returns a task that completes
        /// with its result, exception or cancellation.
        /// </summary>
        private static Task<ImageType> RunAsync<ImageType>(Func<Ref<bool>, ImageType> action)
        {
            var tsc = new TaskCompletionSource<ImageType>();

            // Captured on the calling thread so completion can be posted back to it, for example a
            // UI thread.
            var context = SynchronizationContext.Current;

            Manager.Run(() =>
            {
                var cancel = false;
                SendOrPostCallback postAction;
                try
                {
                    // The Ref wraps the local flag through getter and setter closures so
                    // CancelOrThrowOn can set it from inside the action.
                    var image = action(new Ref<bool>(() => cancel, value => cancel = value));
                    
                    if (cancel)
                    {
                        postAction = _ => tsc.TrySetCanceled();
                    }
                    else
                    {
                        postAction = _ => tsc.TrySetResult(image);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including the Timeout one from CancelOrThrowOn, ends up as
                    // the task's fault.
                    postAction = _ => tsc.TrySetException(ex);
                }

                // Without a captured context the task is completed inline on the worker thread, so
                // continuations may run there.
                if (context != null)
                {
                    context.Post(postAction, null);
                    return;
                }
                else
                {
                    postAction(null);
                }
            });

            return tsc.Task;
        }

        /// <summary>
        /// Small dedicated thread pool for blocking waits; it aims to keep one idle worker per open
        /// device, capped at the processor count.
        /// </summary>
        private class AsyncManager
        {
            public AsyncManager()
            {
                // The device count is tracked live through factory events so the pool size follows
                // devices being opened and disposed.
                _numDevices = DeviceFactory.NumberOfOpenDevices;
                DeviceFactory.NewDevice += (o, e) => { Interlocked.Increment(ref _numDevices); };
                DeviceFactory.DeviceDisposed += (o, e) => { Interlocked.Decrement(ref _numDevices); };
                // Starts MinThreadsNeeded workers up front, e.g. 3 open devices on an 8-core
                // machine gives 3 threads.
                for (var i = MinThreadsNeeded; i > 0; --i)
                {
                    CreateWorker();
                }
            }

            public void Run(Action action)
            {
                if (action == null)
                {
                    throw new ArgumentNullException(nameof(action));
                }

                lock (LockAnchor)
                {
                    // If every idle worker already has a queued action to take, a new one is
                    // started before queuing, so a new action never waits behind long blocking waits.
                    if (_waitingThreads <= _actions.Count)
                    {
                        CreateWorker();
                    }

                    _actions.Enqueue(action);
                    // Wakes one waiting worker to take the action just queued.
                    Monitor.Pulse(LockAnchor);
                }
            }

            private void Worker()
            {
                try
                {
                    // Counted before entering the loop so the shrink check below sees this thread.
                    Interlocked.Increment(ref _numThreads);
                    for (;;)
                    {
                        Action action;

                        lock (LockAnchor)
                        {
                            try
                            {
                                // Marks this thread idle while it waits; Run reads this under the
                                // same lock to decide whether to spawn a thread.
                                ++_waitingThreads;

                                while (_actions.Count == 0)
                                {
                                    // Surplus threads exit once the queue is empty; the finally
                                    // blocks still adjust the idle and thread counts.
                                    if (_numThreads > MinThreadsNeeded)
                                    {
                                        return;
                                    }

                                    // The 3 second timeout lets an idle thread re-check the limit
                                    // after devices were disposed, even without a pulse.
                                    Monitor.Wait(LockAnchor, TimeSpan.FromSeconds(3));
                                }
                            }
                            finally
                            {
                                --_waitingThreads;
                            }

                            // The loop only leaves with a non-empty queue while the lock is held,
                            // so Dequeue cannot fail here.
                            action = _actions.Dequeue();
                        }

                        // Invoked outside the lock so a long blocking wait does not stall Run or
                        // other workers.
                        action.Invoke();
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref _numThreads);
                }
            }

            private void CreateWorker()
            {
                // Background threads do not keep the process alive at exit.
                new System.Threading.Thread(Worker)
                {
                    Name = "I/O Worker Thread", IsBackground = true
                }.Start();
            }

            /// <summary>
            /// Never below zero in practice only if device events stay balanced; with no open
            /// devices, idle workers all exit.
            /// </summary>
            private int MinThreadsNeeded => Math.Min(_numDevices, Environment.ProcessorCount);

            private readonly Queue<Action> _actions = new Queue<Action>();
            private readonly object LockAnchor = new object();
            private int _numDevices;
            private int _numThreads;
            private int _waitingThreads;
        }

        #endregion
    }
}
