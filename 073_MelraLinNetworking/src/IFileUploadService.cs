/*
 * Uploads a file as one awaitable task; unlike the job factory, headers and the HTTP method are
 * required arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.FileSystem;

namespace MelraLin.Networking
{
    public interface IFileUploadService
    {
        Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
