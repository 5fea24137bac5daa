/*
 * Uploads a local file over HTTP, either as the raw body of a PUT or wrapped in multipart content
 * for a POST. Custom headers are first offered to the request; those the request collection
 * refuses are held back. They are applied to the content after its own disposition, type and
 * length headers are set, replacing any of the same name. The content type is a small HttpContent
 * that, when sent, runs a delegate writing the file to the transport stream with progress
 * reporting. The explicit interface method maps an IFile to a FileInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Networking.Extensions;
using MelraLin.Utils.Extensions;
using JetBrains.Annotations;

namespace MelraLin.Networking;

public sealed class FileUploadServiceHttpClientWin32 : IFileUploadService
{
    private readonly INetworkActivityService _networkActivityService;

    public FileUploadServiceHttpClientWin32(INetworkActivityService networkActivityService = null)
    {
        _networkActivityService = networkActivityService;
    }

    public async Task UploadFileAsync(System.Uri uploadUrl,
                                      FileInfo srcFile,
                                      Dictionary<string, string> customHeaders,
                                      string httpMethod,
                                      [CanBeNull] IProgress<IDataSendProgress> progress = null,
                                      CancellationToken cancellationToken = default)
    {
        if (uploadUrl == null)
        {
            throw new ArgumentNullException(nameof(uploadUrl));
        }

        if (srcFile == null)
        {
            throw new ArgumentNullException(nameof(srcFile));
        }

        // The file is checked before any client or content is built.
        srcFile.AssertExists();

        using var client = new HttpClient();
        // The response is buffered by SendAsync, so a response body larger than 64 KiB makes the
        // call fail.
        client.MaxResponseContentBufferSize = 65536;

        // Headers that belong on the content rather than the request, applied once it exists.
        var contentHeaders = new List<KeyValuePair<string, string>>();

        if (customHeaders != null)
        {
            foreach (var kvp in customHeaders)
            {
                // TryAddWithoutValidation returns false for content headers such as Content-Type
                // or Content-Length, so those are deferred to the content.
                if (!client.DefaultRequestHeaders.TryAddWithoutValidation(kvp.Key, kvp.Value))
                {
                    contentHeaders.Add(kvp);
                }
            }
        }

        // The delegate runs only when the request body is serialized during SendAsync. The length
        // is the file size at this moment.
        var actionOfStreamContent = new ActionOfStreamContent(stream => srcFile.WriteFileToStreamWithProgress(stream, progress, cancellationToken), srcFile.Length);

        actionOfStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("file")
        {
            FileName = srcFile.Name
        };

        // The MIME type is chosen from the file name's extension by MimeKit.
        actionOfStreamContent.Headers.ContentType = new MediaTypeHeaderValue(MimeKit.MimeTypes.GetMimeType(srcFile.Name));

        actionOfStreamContent.Headers.ContentLength = srcFile.Length;

        foreach (var kvp in contentHeaders)
        {
            // Removing first makes a custom header replace the computed one. For example, a custom
            // Content-Type overrides the MimeKit type instead of adding a second value.
            actionOfStreamContent.Headers.Remove(kvp.Key);
            actionOfStreamContent.Headers.TryAddWithoutValidation(kvp.Key, kvp.Value);
        }

        using var networkActivityScope = _networkActivityService.CreateScope();

        // Method matching is exact and case-sensitive; any value other than "PUT" or "POST" is
        // rejected.
        if (httpMethod == "PUT")
        {
            var putResponse = await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, uploadUrl)
            {
                Content = actionOfStreamContent
            },
                                                     cancellationToken);

            putResponse.EnsureSuccessStatusCode();
        }
        else if (httpMethod == "POST")
        {
            // MultipartContent with no arguments uses the "mixed" subtype and a generated
            // boundary, with the file as its only part.
            var multipartContent = new MultipartContent
            {
                actionOfStreamContent
            };

            var postResponse = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, uploadUrl)
            {
                Content = multipartContent
            },
                                                      cancellationToken);

            postResponse.EnsureSuccessStatusCode();
        }
        else
        {
            throw new ArgumentException("Unsupported HTTP method: " + httpMethod, nameof(httpMethod));
        }
    }

    /// <summary>
    /// The job factories hand over an IFile; its Path names the file on disk.
    /// </summary>
    Task IFileUploadService.UploadFileAsync(System.Uri uploadUrl,
                                            MelraLin.FileSystem.IFile srcFile,
                                            Dictionary<string, string> customHeaders,
                                            string httpMethod,
                                            IProgress<IDataSendProgress> progress,
                                            CancellationToken cancellationToken)
    {
        return UploadFileAsync(uploadUrl, srcFile == null ? null : new FileInfo(srcFile.Path), customHeaders, httpMethod, progress, cancellationToken);
    }

    /// <summary>
    /// Reporting a known length lets the request send a Content-Length header rather than using
    /// chunked transfer encoding.
    /// </summary>
    private sealed class ActionOfStreamContent : HttpContent
    {
        private readonly long _length;
        private readonly Func<Stream, Task> _actionOfStream;

        public ActionOfStreamContent(Func<Stream, Task> actionOfStream, long length)
        {
            _actionOfStream = actionOfStream ?? throw new ArgumentNullException(nameof(actionOfStream));
            _length         = length;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // The file is read again each time the content is serialized.
            return _actionOfStream.Invoke(stream);
        }

        protected override bool TryComputeLength(out long length)
        {
            length = _length;
            return true;
        }
    }
}
