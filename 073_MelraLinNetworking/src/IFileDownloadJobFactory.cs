/*
 * Creates download jobs for a URI and a destination IFile. An overload adds custom request
 * headers, and both take an optional cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.FileSystem;

namespace MelraLin.Networking
{
    public interface IFileDownloadJobFactory
    {
        IFileDownloadJob DownloadFile(Uri uri, IFile fileDestinationPath, CancellationToken cancellationToken = default(CancellationToken));
        IFileDownloadJob DownloadFile(Uri uri, IFile fileDestinationPath, Dictionary<string, string> customHeaders, CancellationToken cancellationToken = default(CancellationToken));
    }
}
