/*
 * Wraps a general file upload job factory so that each upload is sent as an HTTP PUT carrying the
 * headers from AzureHeadersHelper, while the wrapped factory does the transfer.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.Azure.Core;
using MelraLin.FileSystem;
using MelraLin.Networking;


namespace MelraLin.ObvaNex.Client
{
    public class AzureFileUploadJobFactory
    {
        private readonly IFileUploadJobFactory _fileUploadJobFactory;

        public AzureFileUploadJobFactory(IFileUploadJobFactory fileUploadJobFactory)
        {
            _fileUploadJobFactory = fileUploadJobFactory;
        }

        public IFileUploadJob UploadFile(Uri uploadUrl, IFile file, IProgress<IDataSendProgress> progress = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            Dictionary<string, string> azureHeaders = AzureHeadersHelper.CreateAzureHttpUploadHeaders();
            // Progress and cancellation pass through unchanged, and the returned job comes
            // straight from the wrapped factory.
            return _fileUploadJobFactory.UploadFile(uploadUrl, file, azureHeaders, "PUT", progress, cancellationToken);
        }
    }
}
