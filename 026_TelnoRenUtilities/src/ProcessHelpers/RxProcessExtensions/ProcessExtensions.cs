/*
 * Runs an external process as a connectable Rx sequence of its output lines.
 * CreateConnectableObservable sets the process up for redirected streams. On Connect it subscribes
 * to the output, error and exit events, optionally feeds in input, then starts the process and
 * begins asynchronous line reading. Output and error lines reach the observer as ProcessOutputItem
 * values. On exit the sequence completes for exit code 0, or fails with ProcessErrorException
 * holding the collected error lines. StartSafe and AsCompletion are small helpers for starting a
 * process and for reducing a sequence to its completion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using TelnoRen.Services.Logging;

namespace TelnoRen.Utilities.ProcessHelpers.RxProcessExtensions
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Process.Start can return null when it does not start a new process; turning that into
        /// ProcessStartException lets callers rely on a non-null result.
        /// </summary>
        public static Process StartSafe(ProcessStartInfo startInfo)
        {
            var process = Process.Start(startInfo);
            if (process == null)
            {
                throw new ProcessStartException(startInfo);
            }

            return process;
        }
        /// <summary>
        /// Each subscription attaches its own ErrorDataReceived handler and detaches it on
        /// disposal, so two subscribers each see every error line. An item with null Data arrives
        /// when the stream closes.
        /// </summary>
        private static IObservable<ProcessOutputItem> CreateStandardErrorObservable(this Process process)
        {
            var receivedStdErr = Observable.FromEventPattern<DataReceivedEventHandler, DataReceivedEventArgs>(h => process.ErrorDataReceived += h, h => process.ErrorDataReceived -= h)
                .Select(e => new ProcessOutputItem(ProcessOutputKind.StandardError, e.EventArgs.Data));
            return Observable.Create<ProcessOutputItem>(observer => new CompositeDisposable
            {
                receivedStdErr.SubCatchLog(observer)
            });
        }

        /// <summary>
        /// Same shape as the error observable, but each line is tagged StandardOutput, including
        /// the null-Data item at the end of the stream.
        /// </summary>
        private static IObservable<ProcessOutputItem> CreateStandardOutputObservable(this Process process)
        {
            var receivedStdOut = Observable.FromEventPattern<DataReceivedEventHandler, DataReceivedEventArgs>(h => process.OutputDataReceived += h, h => process.OutputDataReceived -= h)
                .Select(e => new ProcessOutputItem(ProcessOutputKind.StandardOutput, e.EventArgs.Data));
            return Observable.Create<ProcessOutputItem>(observer => new CompositeDisposable
            {
                receivedStdOut.SubCatchLog(observer)
            });
        }
        /// <summary>
        /// Nothing runs until Connect is called on the published result. Through Observable.Using,
        /// the process is configured and started once per connection and disposed when that
        /// connection's subscription ends. Input strings are written exactly as given, with no
        /// newline appended.
        /// </summary>
        public static IConnectableObservable<ProcessOutputItem> CreateConnectableObservable(this Process process, IObservable<string> input = null)
        {
            return Observable.Using(() =>
                    {
                        // Redirecting streams requires UseShellExecute to be false.
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.UseShellExecute = false;
                        // Redirect requested standard streams
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        if (input != null)
                        {
                            process.StartInfo.RedirectStandardInput = true;
                        }

                        return process;
                    }, process_ =>
                        Observable.Create<ProcessOutputItem>(observer =>
                        {
                            // Output and error lines arrive on two reader threads; the observer
                            // gets them one at a time.
                            observer = Observer.Synchronize(observer);
                            // Every handler added here is removed when the returned composite is
                            // disposed.
                            var subscriptions = new CompositeDisposable();
                            // Create standard output observable
                            var output_ = process_.CreateStandardOutputObservable();
                            subscriptions.Add(output_.SubCatchLog(observer));

                            // Create standard error observable
                            var error_ = process_.CreateStandardErrorObservable();
                            subscriptions.Add(error_.SubCatchLog(observer));
                            var errLog = new List<string>();
                            // A second subscription to the error events fills errLog. This same
                            // list object is handed to ProcessErrorException, so the exception
                            // holds the lines gathered up to exit, including any null
                            // end-of-stream entry.
                            subscriptions.Add(error_.SubCatchLog(v => errLog.Add(v.Data)));

                            // Subscribe standard input writer

                            var started = false;
                            if (input != null)
                            {
                                subscriptions.Add(input.Subscribe(s =>
                                {
                                    try
                                    {
                                        // An InvalidOperationException from HasExited or
                                        // StandardInput, such as when input arrives before the
                                        // process has started, is logged and that string is
                                        // dropped.
                                        if(!process.HasExited)
                                            process.StandardInput.Write(s);
                                    }
                                    catch (InvalidOperationException ioe)
                                    {
                                        Log.General.Warn(ioe, "Failed to write to input stream");
                                    }
                                }));
                            }

                            // Subscribe process exited observable
                            subscriptions.Add(Observable.FromEventPattern<EventHandler, EventArgs>(h => process_.Exited += h, h => process_.Exited -= h)
                                .Subscribe(_ =>
                                {
                                    try
                                    {
                                        // A failure to wait is only logged, and the exit code is
                                        // still read below.
                                        process_.WaitForExit();
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Utilities.Warn(e, "Failed to wait for exit.");
                                    }

                                    int? exitCode;
                                    // Check exit code.
                                    try
                                    {
                                        exitCode = process_.ExitCode;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.App.Warn(e, "Unable to get exit code of process.");
                                        // If the exit code cannot be read, that exception ends the
                                        // sequence instead.
                                        observer.OnError(e);
                                        return;
                                    }

                                    // Any non-zero code fails the sequence: exit code 2 with error
                                    // lines ["usage", ""] yields ProcessErrorException with
                                    // message "usage" and ExitCode 2.
                                    if (exitCode != 0)
                                    {
                                        observer.OnError(new ProcessErrorException(process_, exitCode.Value, errLog));
                                    }
                                    else
                                    {
                                        observer.OnCompleted();
                                    }
                                }));

                            // Start the process.
                            started = process_.Start();

                            if (started)
                            {
                                // Reading is begun even if the process has already exited, as its
                                // output stays buffered in the pipes.
                                process_.BeginOutputReadLine();
                                process_.BeginErrorReadLine();
                                // Raised only now, so the wait in the Exited handler above also waits
                                // for the readers; an exit before this still raises Exited.
                                process_.EnableRaisingEvents = true;
                            }

                            return subscriptions;
                        })).Publish();
        }
        /// <summary>
        /// Ignores every value and emits a single Unit, then completion, when the source completes.
        /// Errors pass through unchanged, so a process sequence becomes a one-shot success or
        /// failure signal.
        /// </summary>
        public static IObservable<Unit> AsCompletion<T>(this IObservable<T> observable)
        {
            return Observable.Create<Unit>(observer =>
                observable.Subscribe(_ => { }, observer.OnError, () =>
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                }));
        }
    }

    /// <summary>
    /// One line read from the process; Data is null for the end-of-stream item.
    /// </summary>
    public sealed class ProcessOutputItem
    {
        public ProcessOutputKind Kind { get; }
        public string Data { get; }

        public ProcessOutputItem(ProcessOutputKind kind, string data)
        {
            Kind = kind;
            Data = data;
        }
    }

    public enum ProcessOutputKind
    {
        StandardOutput,
        StandardError
    }
}
