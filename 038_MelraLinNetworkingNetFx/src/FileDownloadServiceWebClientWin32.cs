/*
 * Downloads a URL into a file with WebClient and maps its DownloadProgressChanged events to
 * IDataReceiveProgress deltas. The cancellation token is tied to WebClient.CancelAsync. A
 * DownloadFileCompleted handler records the completion arguments, so after the await the code can
 * tell a cancellation from a failure. On cancellation it deletes the partial file and throws
 * OperationCanceledException. WebClientExtensions supplies the overloads that attach an IProgress
 * to the progress event before the download starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;
using MelraLin.FileSystem.Extensions;
using MelraLin.Networking.Extensions;
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Client.Extensions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;

namespace MelraLin.Networking.NetFx
{
    public class FileDownloadServiceWebClientWin32 : IFileDownloadService
    {
        private readonly ILongDurationActivityNotificationService _longDurationActivityNotificationService;
        private readonly INetworkActivityService _networkActivityService;

        private struct DataReceiveProgress : IDataReceiveProgress
        {
            /// <summary>
            /// The increment is measured against the previous event, and the first event counts
            /// from zero. For example, a previous total of 2048 and a current one of 6144 give
            /// BytesReceived 4096.
            /// </summary>
            public DataReceiveProgress(System.Net.DownloadProgressChangedEventArgs args, System.Net.DownloadProgressChangedEventArgs prevArgs)
            {
                long oldReceived = prevArgs != null ? prevArgs.BytesReceived : 0;
                BytesReceived = args.BytesReceived - oldReceived;
                TotalBytesReceived = args.BytesReceived;
                TotalBytesExpectedToReceive = args.TotalBytesToReceive;
            }

            public long TotalBytesExpectedToReceive { get; }
            public long BytesReceived { get; }
            public long TotalBytesReceived { get; }
        }

        public FileDownloadServiceWebClientWin32(INetworkActivityService networkActivityService = null, 
            ILongDurationActivityNotificationService longDurationActivityNotificationService = null)
        {
            _networkActivityService = networkActivityService;
            _longDurationActivityNotificationService = longDurationActivityNotificationService;
        }

        public async Task DownloadFileAsync(Uri downloadUrl, IFile dstFile, 
            Dictionary<string, string> customHeaders, 
            IProgress<IDataReceiveProgress> progress = null, CancellationToken cancellationToken = default)
        {
            if (downloadUrl == null) throw new ArgumentNullException(nameof(downloadUrl));            
            if (dstFile == null) throw new ArgumentNullException(nameof(dstFile));

            await dstFile.Directory.CreateIfNotExistsAsync();
            await dstFile.DeleteIfExistsAsync();

            using (var wc = new WebClient())
            {
                if (customHeaders != null)
                {
                    foreach (var keyValuePair in customHeaders)
                    {
                        wc.Headers.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                AsyncCompletedEventArgs completedEventArgs = null;
                // Records the last completion arguments so the code after the await can check
                // Cancelled.
                wc.DownloadFileCompleted += (sender, completedArgs) => completedEventArgs = completedArgs;

                try
                {
                    // Disposing the registration at the end of this block stops a later
                    // cancellation from calling CancelAsync on a finished client.
                    using (cancellationToken.Register(wc.CancelAsync))
                    {
                        using (_networkActivityService.CreateScope())
                        using (_longDurationActivityNotificationService.CreateScope())
                        using (var internalProgress = new ObservableProgress<DownloadProgressChangedEventArgs>())
                        {
                            // Holds the previous event so each report can compute its increment.
                            // It is updated after every report.
                            DownloadProgressChangedEventArgs lastArgs = null;
                            using (internalProgress.Subscribe(args =>
                            {
                                progress?.Report(new DataReceiveProgress(args, lastArgs));
                                lastArgs = args;
                            }))
                            {
                                // Uses the Uri overload from WebClientExtensions below, which
                                // hooks progress before starting.
                                await
                                    wc.DownloadFileTaskAsync(downloadUrl, dstFile.Path, internalProgress);
                            }
                        }
                    }
                }
                catch (WebException)
                {
                    // A WebException that follows a cancellation is swallowed here and handled
                    // below. Any other WebException propagates.
                    if (!completedEventArgs.Cancelled) throw; // We expect this exceptions to happen after cancel
                }

                if (completedEventArgs != null)
                {
                    if (completedEventArgs.Cancelled)
                    {
                        // Removes the partially written file before the cancellation surfaces.
                        await dstFile.DeleteIfExistsAsync();
                        // This throws only if the caller's token is cancelled. Otherwise the
                        // method returns normally after deleting the file.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }

            
        }
    }


    /// <summary>
    /// Each call adds another DownloadProgressChanged handler to the client, and nothing removes
    /// it. The handler therefore lives as long as the WebClient.
    /// </summary>
    public static class WebClientExtensions
    {
        /// <summary>
        /// Variant taking the address as a string. When progress is null, no handler is attached
        /// and the call is just DownloadFileTaskAsync.
        /// </summary>
        public static Task DownloadFileTaskAsync(this WebClient wc, string address, string fileName, IProgress<DownloadProgressChangedEventArgs> progress)
        {
            if (progress != null)
                wc.DownloadProgressChanged += (s, e) => progress.Report(e);

            return wc.DownloadFileTaskAsync(address, fileName);
        }

        /// <summary>
        /// Variant taking the address as a Uri, used by the download service above.
        /// </summary>
        public static Task DownloadFileTaskAsync(this WebClient wc, Uri address, string fileName, IProgress<DownloadProgressChangedEventArgs> progress)
        {
            if (progress != null)
                wc.DownloadProgressChanged += (s, e) => progress.Report(e);

            return wc.DownloadFileTaskAsync(address, fileName);
        }



    }

}
