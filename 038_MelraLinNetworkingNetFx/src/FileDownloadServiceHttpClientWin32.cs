/*
 * Downloads a URL into a file with HttpClient and reports progress as the body streams in. The
 * destination directory is created and any existing file is deleted before the request is sent.
 * The request reads only the headers before returning, so the body is copied straight from the
 * network stream into the file. The copy reports cumulative byte counts to an
 * ObservableProgress<long>. Its subscriber turns each count into an IDataReceiveProgress that
 * carries both the increment and the running total. All of this runs inside scopes opened on the
 * two optional services.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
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
    public class FileDownloadServiceHttpClientWin32 : IFileDownloadService
    {
        private readonly ILongDurationActivityNotificationService _longDurationActivityNotificationService;
        private readonly INetworkActivityService _networkActivityService;

        /// <summary>
        /// Snapshot handed to the caller's progress. BytesReceived is the increment since the
        /// previous report, and TotalBytesReceived is the running total.
        /// </summary>
        private struct DataReceiveProgress : IDataReceiveProgress
        {
            public long TotalBytesExpectedToReceive { get; internal set; }
            public long BytesReceived { get; internal set; }
            public long TotalBytesReceived { get; internal set; }
        }

        /// <summary>
        /// Both services are optional and are stored exactly as given, which may be null.
        /// </summary>
        public FileDownloadServiceHttpClientWin32(INetworkActivityService networkActivityService = null,
            ILongDurationActivityNotificationService longDurationActivityNotificationService = null)
        {
            _networkActivityService = networkActivityService;
            _longDurationActivityNotificationService = longDurationActivityNotificationService;
        }

        /// <summary>
        /// customHeaders and progress may be null. Any existing file at the destination is removed
        /// before the request, so an earlier file at that path is gone even if the download then
        /// fails.
        /// </summary>
        public async Task DownloadFileAsync(Uri downloadUrl, IFile dstFile,
            Dictionary<string, string> customHeaders,
            IProgress<IDataReceiveProgress> progress = null, CancellationToken cancellationToken = default)
        {
            if (downloadUrl == null) throw new ArgumentNullException(nameof(downloadUrl));
            if (dstFile == null) throw new ArgumentNullException(nameof(dstFile));

            // The directory has to exist before CreateAsync can create the file inside it.
            await dstFile.Directory.CreateIfNotExistsAsync();
            await dstFile.DeleteIfExistsAsync();
            
            using (var httpClient = new HttpClient())
            {
                if (customHeaders != null)
                {
                    foreach (var keyValuePair in customHeaders)
                    {
                        // The headers are added to this call's own client only. Add validates each
                        // header, so a name that belongs on content rather than on the request
                        // throws here.
                        httpClient.DefaultRequestHeaders.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                using (_networkActivityService.CreateScope())
                using (_longDurationActivityNotificationService.CreateScope())
                {
                    // Start reading response body as a stream as soon as headers are received
                    using (var responseMessage = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                    {
                        // A non-success status throws HttpRequestException before the destination
                        // file is created.
                        responseMessage.EnsureSuccessStatusCode();

                        using (var httpStream = await responseMessage.Content.ReadAsStreamAsync())
                        {
                            // When the server sends no Content-Length, Int64.MaxValue becomes the
                            // expected total. A consumer dividing 1,000 received bytes by it gets
                            // a fraction near zero instead of a division by zero.
                            var totalBytesToReceive = Int64.MaxValue;
                            if (responseMessage.Content.Headers.ContentLength != null)
                                totalBytesToReceive = responseMessage.Content.Headers.ContentLength.Value;

                            await dstFile.CreateAsync(CreationCollisionOption.ReplaceExisting);

                            using (var dstStream = await dstFile.OpenAsync(FileAccess.ReadWrite))
                            {
                                using (var internalProgress = new ObservableProgress<long>())
                                {
                                    // Captured by the subscriber, this holds the total from the
                                    // previous report. Reports of 4096 and then 10000 give
                                    // BytesReceived values of 4096 and then 5904.
                                    var lastBytesRead = 0L;
                                    using (internalProgress.Subscribe(bytesRead =>
                                    {
                                        if (progress != null)
                                        {
                                            var args = new DataReceiveProgress
                                            {
                                                BytesReceived = bytesRead - lastBytesRead,
                                                TotalBytesReceived = bytesRead,
                                                TotalBytesExpectedToReceive = totalBytesToReceive
                                            };

                                            progress.Report(args);
                                        }

                                        // This is updated even when no progress sink was given, so
                                        // the deltas stay consistent.
                                        lastBytesRead = bytesRead;
                                    }))
                                    {
                                        // The subscriber treats each value reported during the
                                        // copy as a cumulative count. The token cancels the copy.
                                        await httpStream.CopyToAsync(dstStream, internalProgress, cancellationToken);

                                    }
                                }

                        
                            }
                        }
                    }
                }
            }
        }
    }
}
