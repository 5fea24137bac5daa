/*
 * Downloads an HTTP resource into a local file by streaming the response body, reporting progress
 * as it goes. The public method checks its arguments, makes sure the destination folder exists and
 * builds a fresh HttpClient carrying the custom headers. It then opens both activity scopes, which
 * stay open until the copy ends, and requests the URL. Only after a success status does it open
 * the file and copy the body into it. Cumulative byte counts from the copy pass through an
 * internal observable progress, and its subscriber turns them into per-chunk reports for the
 * caller. The explicit interface method maps an IFile to a FileInfo and always uses
 * FileMode.Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Common;
using MelraLin.Networking.Extensions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using JetBrains.Annotations;

namespace MelraLin.Networking;

public class FileDownloadServiceHttpClientWin32
    : IFileDownloadService
{
    /// <summary>
    /// Both services are used only to open scopes that last from before the request until the copy
    /// completes.
    /// </summary>
    private readonly ILongDurationActivityNotificationService _longDurationActivityNotificationService;
    private readonly INetworkActivityService _networkActivityService;

    public FileDownloadServiceHttpClientWin32(INetworkActivityService networkActivityService = null,
                                              ILongDurationActivityNotificationService longDurationActivityNotificationService = null)
    {
        _networkActivityService                   = networkActivityService;
        _longDurationActivityNotificationService = longDurationActivityNotificationService;
    }

    public async Task DownloadFileAsync(System.Uri downloadUrl,
                                        FileInfo dstFile,
                                        Dictionary<string, string> customHeaders,
                                        FileMode fileMode = FileMode.Create,
                                        [CanBeNull] IProgress<IDataReceiveProgress> progress = null,
                                        CancellationToken cancellationToken = default)
    {
        if (downloadUrl == null)
        {
            throw new ArgumentNullException(nameof(downloadUrl));
        }

        if (dstFile == null)
        {
            throw new ArgumentNullException(nameof(dstFile));
        }

        // The folder is created before any network work, so opening the file later cannot fail on
        // a missing directory.
        dstFile.Directory.CreateIfNotExists();

        // A client per call keeps the custom headers on this download only.
        using var client = new HttpClient();

        if (customHeaders != null)
        {
            foreach (var kvp in customHeaders)
            {
                // Add validates the name, so a header that belongs on content rather than on a
                // request, such as Content-Type, throws here instead of being skipped.
                client.DefaultRequestHeaders.Add(kvp.Key, kvp.Value);
            }
        }

        using var networkActivityScope                = _networkActivityService.CreateScope();
        using var longDurationActivityNotificanScope = _longDurationActivityNotificationService.CreateScope();

        // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk rather
        // than buffered in memory first.
        using var response = await client.GetAsync(downloadUrl,
                                                   HttpCompletionOption.ResponseHeadersRead,
                                                   cancellationToken);

        // This throws before the file is opened, so an error response never creates or truncates
        // the destination.
        response.EnsureSuccessStatusCode();

        using var httpStream = await response.Content.ReadAsStreamAsync(cancellationToken);

        // Without a Content-Length header the expected total is reported as Int64.MaxValue.
        var totalBytesToReceive = Int64.MaxValue;

        if (response.Content.Headers.ContentLength.HasValue)
        {
            totalBytesToReceive = response.Content.Headers.ContentLength.Value;
        }

        // With the default FileMode.Create, an existing file is truncated.
        await using var dstStream = dstFile.Open(fileMode);

        using var internalProgress = new ObservableProgress<long>(new Subject<long>());

        // Captured by the subscriber below, it holds the previous running total. It is updated
        // even when no caller progress was supplied.
        long lastBytesRead = 0;

        using var subscription = internalProgress.Subscribe(bytesRead =>
                                                            {
                                                                if (progress != null)
                                                                {
                                                                    // Each value is treated as a running total. For
                                                                    // example, values 4096 then 8192 report
                                                                    // BytesReceived 4096 and TotalBytesReceived 4096,
                                                                    // then 4096 and 8192.
                                                                    var receiveProgress = new DataReceiveProgress
                                                                    {
                                                                        BytesReceived            = bytesRead - lastBytesRead,
                                                                        TotalBytesReceived               = bytesRead,
                                                                        TotalBytesExpectedToReceive = totalBytesToReceive
                                                                    };

                                                                    progress.Report(receiveProgress);
                                                                }

                                                                lastBytesRead = bytesRead;
                                                            });

        await httpStream.CopyToAsync(dstStream,
                                     internalProgress,
                                     cancellationToken,
                                     4096);
    }

    /// <summary>
    /// The job factories hand over an IFile; its Path names the destination on disk, which is
    /// created or overwritten.
    /// </summary>
    Task IFileDownloadService.DownloadFileAsync(System.Uri downloadUrl,
                                                MelraLin.FileSystem.IFile fileDestinationPath,
                                                Dictionary<string, string> customHeaders,
                                                IProgress<IDataReceiveProgress> progress,
                                                CancellationToken cancellationToken)
    {
        return DownloadFileAsync(downloadUrl,
                                 fileDestinationPath == null ? null : new FileInfo(fileDestinationPath.Path),
                                 customHeaders,
                                 FileMode.Create,
                                 progress,
                                 cancellationToken);
    }

    /// <summary>
    /// The setters are internal, so only this assembly fills in the values. Callers read them
    /// through IDataReceiveProgress.
    /// </summary>
    private struct DataReceiveProgress : IDataReceiveProgress
    {
        public long TotalBytesExpectedToReceive { get; internal set; }

        public long BytesReceived { get; internal set; }

        public long TotalBytesReceived { get; internal set; }
    }
}
