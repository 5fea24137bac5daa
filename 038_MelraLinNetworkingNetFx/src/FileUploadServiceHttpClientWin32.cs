/*
 * Uploads a file with HttpClient, either by PUT, with the file as the whole body, or by POST, with
 * the file as one part of a MultipartContent. The body is an HttpContent subclass whose
 * serialization is a callback that writes the file into the request stream while reporting
 * progress. Its fixed length makes the request go out with a Content-Length. Each custom header is
 * placed on the request when HttpClient accepts it there. Headers it rejects are applied to the
 * content instead, replacing the defaults built from the file's name, extension and length.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Azure.Core;
using MelraLin.FileSystem;
using MelraLin.FileSystem.Extensions;
using MelraLin.Networking.Extensions;

namespace MelraLin.Networking.NetFx
{
    public sealed class FileUploadServiceHttpClientWin32 : IFileUploadService
    {
        private readonly INetworkActivityService _networkActivityService;

        /// <summary>
        /// Content whose bytes come from the callback at send time. TryComputeLength always reports
        /// the length passed in, so the callback must write exactly that many bytes.
        /// </summary>
        private class ActionOfStreamContent : HttpContent
        {
            private readonly Func<System.IO.Stream, Task> _actionOfStream;
            private readonly long _length;

            public ActionOfStreamContent(Func<System.IO.Stream, Task> actionOfStream, long length)
            {
                // A null callback is rejected at construction.
                _actionOfStream = actionOfStream ?? throw new ArgumentNullException(nameof (actionOfStream));
                _length = length;
            }

            protected override Task SerializeToStreamAsync(System.IO.Stream stream, TransportContext context)
            {
                return this._actionOfStream(stream);
            }

            protected override bool TryComputeLength(out long length)
            {
                length = _length;
                return true;
            }
        }
        
        public FileUploadServiceHttpClientWin32(INetworkActivityService networkActivityService = null)
        {
            _networkActivityService = networkActivityService;
        }

        public async Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod, IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default)
        {
            if (uploadUrl == null) throw new ArgumentNullException(nameof(uploadUrl));
            if (srcFile == null) throw new ArgumentNullException(nameof(srcFile));

            // The source file must exist before any client or content is built.
            srcFile.AssertExists();

            using (var client = new HttpClient())
            {
                // Caps buffering of the response body at 65,536 bytes, so a larger response fails
                // the request.
                client.MaxResponseContentBufferSize = 65536;

                // Headers that belong on the content rather than the request, applied once it
                // exists.
                var contentHeaders = new List<KeyValuePair<string, string>>();

                if (customHeaders != null)
                {
                    foreach (var keyValuePair in customHeaders)
                    {
                        // TryAddWithoutValidation returns false for content header names such as
                        // Content-Type. Those headers are collected here and applied to the
                        // content once it exists.
                        if (!client.DefaultRequestHeaders.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value))
                        {
                            contentHeaders.Add(keyValuePair);
                        }
                    }
                }

                // The callback does not run here. It runs when SendAsync serializes the content,
                // so the file is read during the send.
                var contentStreamReader = new ActionOfStreamContent(stream => srcFile.WriteFileToStreamWithProgress(stream, progress, cancellationToken), srcFile.Length)
                {
                    Headers =
                    {
                        ContentDisposition = new ContentDispositionHeaderValue("file")
                        {
                            FileName = srcFile.Name
                        },
                        ContentType = new MediaTypeHeaderValue(MimeTypeUtils.GetMimeTypeFromFileExtension(srcFile.Extension)),
                        ContentLength = srcFile.Length
                    }
                };

                // Removing before adding makes a custom value replace the default. For example, a
                // caller's Content-Type replaces the MIME type guessed from the extension.
                foreach (var keyValuePair in contentHeaders)
                {
                    contentStreamReader.Headers.Remove(keyValuePair.Key);
                    contentStreamReader.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
                }

                using (_networkActivityService.CreateScope())
                {
                    switch (httpMethod)
                    {
                        case "PUT":
                        {
                            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Put, uploadUrl)
                            { Content = contentStreamReader };
                            // For PUT, the file content is the entire request body.
                            var response = await client.SendAsync(httpRequestMessage, cancellationToken);
                            response.EnsureSuccessStatusCode();
                            break;
                        }
                        case "POST":
                        {
                            // For POST, the file becomes the single part of a MultipartContent,
                            // whose default subtype is mixed.
                            var multipartContent = new MultipartContent() { contentStreamReader };
                            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, uploadUrl)
                            { Content = multipartContent };
                            var response = await client.SendAsync(httpRequestMessage, cancellationToken);
                            response.EnsureSuccessStatusCode();
                            break;
                        }
                        // Any method other than PUT or POST is rejected.
                        default:
                            // Matching is case-sensitive, so "put", "post" and a null method all
                            // end up here.
                            throw new ArgumentException("Unsupported HTTP method: " + httpMethod, nameof(httpMethod));
                    }
                }
            }
        }
    }
}
