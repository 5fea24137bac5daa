/*
 * Creates upload jobs for a URL and a source file, with an overload that adds custom headers. The
 * HTTP method, progress receiver and cancellation token are optional, and a null method is left to
 * implementations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.FileSystem;

namespace MelraLin.Networking
{
    public interface IFileUploadJobFactory
    {
        IFileUploadJob UploadFile(Uri uploadUrl, IFile srcFile, string httpMethod = null, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));
        IFileUploadJob UploadFile(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod = null, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
