/*
 * Uploads a file with HttpWebRequest. The request is built and its whole body written first: the
 * raw file for PUT, or a multipart form for POST. Only then is the response awaited, and its body
 * logged. Both request builders set ContentLength up front and turn off write buffering and
 * chunking, so the bytes written must match the declared length exactly. A WebException is turned
 * into a cancellation exception when the caller's token has been cancelled. The scopes from the
 * optional services cover both writing the body and reading the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Azure.Core;
using MelraLin.FileSystem;
using MelraLin.FileSystem.Extensions;
using MelraLin.Logging;
using MelraLin.Networking.Extensions;
using MelraLin.Networking.Http;
using MelraLin.ObvaNex.Client;
using MelraLin.ObvaNex.Client.Extensions;

namespace MelraLin.Networking.NetFx
{
    public sealed class FileUploadServiceHttpWebRequestWin32 : IFileUploadService
    {
        private readonly ILongDurationActivityNotificationService _longDurationActivityNotificationService;
        private readonly INetworkActivityService _networkActivityService;
        /// <summary>
        /// Used only to log the server's response text after a successful upload.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger<FileUploadServiceHttpWebRequestWin32>();

        public FileUploadServiceHttpWebRequestWin32(INetworkActivityService networkActivityService = null,
            ILongDurationActivityNotificationService longDurationActivityNotificationService = null)
        {
            _networkActivityService = networkActivityService;
            _longDurationActivityNotificationService = longDurationActivityNotificationService;
        }

        public async Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod,
            IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default)
        {
            if (uploadUrl == null) throw new ArgumentNullException(nameof(uploadUrl));
            if (srcFile == null) throw new ArgumentNullException(nameof(srcFile));

            // Fails before any request is created if the source file is missing.
            srcFile.AssertExists();

            using (_networkActivityService.CreateScope())
            using (_longDurationActivityNotificationService.CreateScope())
            {
                // Holds a request whose body has already been fully written. Only the response is
                // still pending.
                WebRequest webRequestTask;
                switch (httpMethod)
                {
                    case "PUT":
                        webRequestTask = await UploadFilePutAsync(uploadUrl, srcFile, customHeaders, progress, cancellationToken);
                        break;
                    case "POST":
                        webRequestTask = await UploadFilePostAsync(uploadUrl, srcFile, customHeaders, progress, cancellationToken);
                        break;
                    default:
                    {
                        // Any other method, including null, throws before any request is created.
                        throw new NotImplementedException(httpMethod);
                    }
                }

                try
                {
                    using (var response = await webRequestTask.GetResponseAsync())
                    {
                        await HandleResponse(response);
                    }
                }
                catch (WebException ex)
                {
                    // When the request was cancelled and the token is set, this throws
                    // OperationCanceledException. Otherwise execution falls through to the next
                    // check.
                    if (ex.Status == WebExceptionStatus.RequestCanceled)
                        cancellationToken.ThrowIfCancellationRequested();

                    // Any other WebException that occurs while the token is set becomes a
                    // TaskCanceledException wrapping the original.
                    if (cancellationToken.IsCancellationRequested) throw new TaskCanceledException(ex.Message, ex);

                    // Otherwise the original exception is rethrown with its stack intact.
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads the whole response body as text and logs it at info level. With no response stream
        /// it returns early, and the caller's using still disposes the response.
        /// </summary>
        private async Task HandleResponse(WebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            {
                if (responseStream == null) return;

                using (var responseReader = new StreamReader(responseStream))
                {
                    var serverResponse = await responseReader.ReadToEndAsync();
                    _logger.InfoFormat("UploadFileAsync(): File uploaded, server response is: {0}", serverResponse);
                }
            }

            // Closes the response after its body is read. The caller's using disposes it again
            // afterwards.
            response.Close();
        }


        /// <summary>
        /// Builds a POST request with a multipart form body, writes every part, and returns the
        /// request without reading its response.
        /// </summary>
        private async Task<WebRequest> UploadFilePostAsync(Uri url, IFile srcFile, Dictionary<string, string> headers,
            IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            // A null proxy sends the request directly and bypasses the system proxy settings.
            request.Proxy = null;
            request.Method = "POST";
            request.KeepAlive = true;
            // Supplies the process's default Windows credentials if the server challenges.
            request.Credentials = CredentialCache.DefaultCredentials;
            
            if (headers != null)
            {
                foreach (var kvp in headers)
                {
                    // Those headers must be set not directly, but via dedicated properties
                    if (kvp.Key == "Content-Type")
                        continue;

                    // Key matching is case-sensitive. A "referer" written in lowercase would go to
                    // Headers.Add below.
                    if (kvp.Key == "Referer")
                    {
                        request.Referer = kvp.Value;
                        continue;
                    }

                    // WebHeaderCollection rejects restricted headers such as Content-Length when
                    // they are added this way, so those throw here.
                    request.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            // With buffering and chunking off, ContentLength must be set before the request stream
            // is opened, and the body is streamed straight to the connection.
            request.AllowWriteStreamBuffering = false;
            request.SendChunked = false;

            // The form is built from the file, and its ContentLength must equal the total size of
            // all parts written below.
            var uploadForm = MultiPartFormUploadHelper.GenerateMultiPartUploadFormForFile(srcFile);
            request.ContentType = uploadForm.ContentType;
            request.ContentLength = uploadForm.ContentLength;

            // FromAsync wraps the Begin/End pair in a task. Cancellation reaches only the part
            // writes below.
            using (var requestStream = await Task<Stream>.Factory.FromAsync(request.BeginGetRequestStream, request.EndGetRequestStream, request))
            {
                foreach (var part in uploadForm.PostContentParts)
                {
                    // Parts are written in order, each reporting progress and observing the token.
                    await part.WriteToStream(requestStream, progress, cancellationToken);
                }
            }

            return request;
        }

        /// <summary>
        /// Builds a PUT request whose body is the raw file, writes it, and returns the request
        /// without reading its response.
        /// </summary>
        private async Task<WebRequest>  UploadFilePutAsync(Uri uploadUrl, IFile srcFile,
            Dictionary<string, string> headers,
            IProgress<IDataSendProgress> progress, CancellationToken cancellationToken = default)
        {
            var request = (HttpWebRequest)WebRequest.Create(uploadUrl);
            request.Method = "PUT";
            request.Proxy = null;
            request.KeepAlive = true;
            request.Credentials = CredentialCache.DefaultCredentials;
            // The declared length is the file size, because the body is exactly the file's bytes.
            request.ContentLength = srcFile.Length;
            request.AllowWriteStreamBuffering = false;
            request.SendChunked = false;

            // Content-Type is set only when a header dictionary is given. With null headers the
            // request carries no Content-Type at all. The MIME type from the extension is used
            // only when the dictionary lacks a Content-Type key.
            if (headers != null)
            {
                if (headers.TryGetValue("Content-Type", out var contentType))
                {
                    request.ContentType = contentType;
                }
                else
                {
                    request.ContentType = MimeTypeUtils.GetMimeTypeFromFileExtension(srcFile.Extension);
                }

                foreach (var kvp in headers)
                {
                    // We shouldn't set theses pseudo headers.
                    if (kvp.Key == "Content-Type")
                        continue;

                    if (kvp.Key == "Referer")
                    {
                        request.Referer = kvp.Value;
                        continue;
                    }

                    // Restricted headers passed in headers throw here, as in the POST builder.
                    request.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            using (var requestStream = await request.GetRequestStreamAsync())
            {
                // Writes the whole file into the request stream, reporting progress and honouring
                // the token.
                await srcFile.WriteFileToStreamWithProgress2(requestStream, progress, cancellationToken);
            }

            return request;
        }
    }
}
