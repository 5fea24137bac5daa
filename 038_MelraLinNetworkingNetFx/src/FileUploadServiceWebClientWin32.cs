/*
 * Uploads a file with WebClient.UploadFileTaskAsync, using the given HTTP method or WebClient's
 * default when it is null. UploadProgressChanged events become IDataSendProgress reports with
 * increments. The cancellation token is tied to WebClient.CancelAsync. The UploadFileCompleted
 * handler keeps the completion arguments, so after a WebException the code can tell a cancellation
 * from a failure.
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

namespace MelraLin.Networking.NetFx
{
    public sealed class FileUploadServiceWebClientWin32 : IFileUploadService
    {
        /// <summary>
        /// Progress snapshot whose increment is clamped at zero. A previous total of 8192 and a
        /// current one of 8192 give BytesSent 0. A current total below the previous one also gives
        /// 0 rather than a negative number.
        /// </summary>
        private struct DataSendProgress : IDataSendProgress
        {
            public DataSendProgress(UploadProgressChangedEventArgs progressArgs, UploadProgressChangedEventArgs prevArgs)
            {
                long oldReceived = prevArgs != null ? prevArgs.BytesSent : 0;
                BytesSent = Math.Max(0, progressArgs.BytesSent - oldReceived);
                TotalBytesSent = progressArgs.BytesSent; 
                TotalBytesExpectedToSend = progressArgs.TotalBytesToSend;
            }

            public long TotalBytesExpectedToSend { get; }
            public long BytesSent { get; }
            public long TotalBytesSent { get; }
        }

        private readonly INetworkActivityService _networkActivityService;

  
        public FileUploadServiceWebClientWin32(INetworkActivityService networkActivityService = null)
        {
            _networkActivityService = networkActivityService;
        }
        

        public async Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod,
            IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default)
        {
            if (uploadUrl == null) throw new ArgumentNullException(nameof(uploadUrl));
            if (srcFile == null) throw new ArgumentNullException(nameof(srcFile));

            srcFile.AssertExists();

            using (var wc = new WebClient())
            {
                if (customHeaders != null)
                {
                    foreach (var keyValuePair in customHeaders)
                    {
                        // WebClient checks these header names when it sends, so an unusable header
                        // fails the upload rather than this loop.
                        wc.Headers.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                AsyncCompletedEventArgs completedEventArgs = null;
                wc.UploadFileCompleted += (sender, completedArgs) => completedEventArgs = completedArgs;

                // The previous event is replaced before each report and is updated even when
                // progress is null, so the increments stay consistent.
                UploadProgressChangedEventArgs prevArgs = null;
                wc.UploadProgressChanged += (sender, progressArgs) =>
                {
                    var newArgs = new DataSendProgress(progressArgs, prevArgs);
                    prevArgs = progressArgs;
                    progress?.Report(newArgs);
                };

                try
                {
                    // The registration is disposed when the upload ends, so a later cancellation
                    // does not touch the client.
                    using (cancellationToken.Register(wc.CancelAsync))
                    {
                        using (_networkActivityService.CreateScope())
                        {
                            // With a null method the two-argument overload is used. Any other
                            // string is passed through unchanged, so "PUT" issues a PUT.
                            if(httpMethod == null)
                                await wc.UploadFileTaskAsync(uploadUrl, srcFile.Path);  // Doc says "For HTTP resources, this method uses the POST method by default."
                            else
                                await wc.UploadFileTaskAsync(uploadUrl, httpMethod, srcFile.Path);
                        }
                    }
                }
                catch (WebException)
                {
                    // A WebException that follows a cancellation is swallowed so the check below
                    // can raise the cancellation instead. Other WebExceptions propagate.
                    if (!completedEventArgs.Cancelled) throw; // We expect this exceptions to happen after cancel
                }

                if (completedEventArgs != null)
                {
                    if (completedEventArgs.Cancelled)
                    {
                        // This throws OperationCanceledException only when the caller's token is
                        // set. Otherwise the method returns normally.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
        }
    }
}
