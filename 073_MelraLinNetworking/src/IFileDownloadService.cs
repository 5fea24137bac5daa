/*
 * Downloads a URL into a destination file as one awaitable task with custom headers; progress and
 * cancellation are optional.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;

namespace MelraLin.Networking
{
    public interface IFileDownloadService
    {
        Task DownloadFileAsync(Uri downloadUrl, IFile fileDestinationPath, Dictionary<string, string> customHeaders, IProgress<IDataReceiveProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
