/*
 * Drives the .NET Framework upload and download services against a local LoopbackHttpServer and
 * files under TempDir. Upload tests cover the HttpWebRequest, HttpClient and WebClient services:
 * method handling, PUT as a raw body versus POST as multipart form data, custom headers, content
 * type, failures on missing files and error statuses, and progress. Download tests run the
 * HttpClient and WebClient services into a new folder, over a longer existing file, with progress
 * deltas and with cancellation. A CountingNetworkActivityService checks that each transfer enters
 * and leaves network activity exactly once. WritableDiskFile gives the download services a real
 * file and folder to create and replace.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using MelraLin.FileSystem;
using MelraLin.Networking;
using MotionCatalyst.Tests.MelraLinNetworking;
using Xunit;
using DiskFile = MotionCatalyst.Tests.MelraLinNetworking.DiskFile;

namespace MotionCatalyst.Tests.MelraLinNetworkingNetFx
{
    // Inside the namespace, so these win over MelraLin.Networking's classes of the same names.
    using MelraLin.Networking.NetFx;

    /// <summary>
    /// A file on disk with a real folder, for the download services (which create the folder and
    /// replace the file).
    /// </summary>
    internal sealed class WritableDiskFile : IFile
    {
        /// <summary>
        /// Folder view of a disk path: Name, Path, Exists and CreateAsync work on disk, and every
        /// other member throws NotSupportedException.
        /// </summary>
        private sealed class DiskFolder : IFolder
        {
            public DiskFolder(string path) { Path = path; }
            public IFolder Parent => throw new NotSupportedException();
            public string Name => System.IO.Path.GetFileName(Path);
            public string Path { get; }
            public bool Exists() => System.IO.Directory.Exists(Path);
            /// <summary>
            /// CreateDirectory also creates missing parents and does nothing if the folder exists;
            /// the collision option is ignored.
            /// </summary>
            public Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None) { System.IO.Directory.CreateDirectory(Path); return Task.CompletedTask; }
            public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option = CreationCollisionOption.None) => throw new NotSupportedException();
            public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option = CreationCollisionOption.None) => throw new NotSupportedException();
            public Task DeleteAsync() => throw new NotSupportedException();
            public Task<IFile> GetFile(string name) => throw new NotSupportedException();
            public Task<IList<IFile>> GetFiles() => throw new NotSupportedException();
            public Task<IFolder> GetFolder(string name) => throw new NotSupportedException();
            public Task<IList<IFolder>> GetFolders() => throw new NotSupportedException();
        }

        public WritableDiskFile(string path) { Path = path; }
        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Extension => System.IO.Path.GetExtension(Path);
        /// <summary>
        /// Read from disk on each access, so it throws FileNotFoundException while the file is
        /// absent.
        /// </summary>
        public long Length => new FileInfo(Path).Length;
        /// <summary>
        /// Built afresh from the parent path on each access, so it keeps no state.
        /// </summary>
        public IFolder Directory => new DiskFolder(System.IO.Path.GetDirectoryName(Path));
        public bool Exists() => File.Exists(Path);
        public Task<Stream> OpenAsync(MelraLin.FileSystem.FileAccess fileAccess) =>
            Task.FromResult<Stream>(fileAccess == MelraLin.FileSystem.FileAccess.Read ? File.OpenRead(Path) : File.Open(Path, FileMode.OpenOrCreate));
        /// <summary>
        /// File.Create truncates an existing file to zero length; the handle is closed at once so
        /// later opens are not blocked.
        /// </summary>
        public Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None) { File.Create(Path).Dispose(); return Task.CompletedTask; }
        public Task DeleteAsync() { File.Delete(Path); return Task.CompletedTask; }
        /// <summary>
        /// Copy and move are not supported.
        /// </summary>
        public Task CopyAsync(IFile dstFile) => throw new NotSupportedException();
        public void Move(IFile destFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists) => throw new NotSupportedException();
        public Task MoveAsync(IFile dstFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists) => throw new NotSupportedException();
        /// <summary>
        /// Equality is an exact, case-sensitive comparison of the path strings.
        /// </summary>
        public bool Equals(IFile other) => other != null && other.Path == Path;
    }

    /// <summary>
    /// Uploads a small ASCII file and inspects the single request the server recorded.
    /// </summary>
    public class NetFxUploadTests
    {
        /// <summary>
        /// 21 ASCII bytes; multipart bodies are searched for this text, so it needs to be
        /// distinctive.
        /// </summary>
        private static readonly byte[] Content = Encoding.ASCII.GetBytes("swing-data-0123456789");

        /// <summary>
        /// A server that answers every request with 200 and the text "stored".
        /// </summary>
        private static LoopbackHttpServer Ok() => new(_ => (200, "text/plain", Encoding.UTF8.GetBytes("stored")));

        [Theory]
        [InlineData("PUT")]
        [InlineData("POST")]
        public async Task HttpWebRequest_upload_sends_the_file_and_the_custom_headers(string method)
        {
            using var dir = new TempDir();
            using var server = Ok();
            var net = new CountingNetworkActivityService();
            var file = new DiskFile(dir.File("take.txt", Content));
            // HttpWebRequest does not let Referer be set through its Headers collection, so this
            // case checks that the header still reaches the server.
            var headers = new Dictionary<string, string> { ["x-token"] = "abc", ["Referer"] = "http://origin.test/" };

            // The last argument is the progress sink, passed here as null.
            await new FileUploadServiceHttpWebRequestWin32(net).UploadFileAsync(new Uri(server.BaseUrl + "up"), file, headers, method, null);

            var req = Assert.Single(server.Requests);
            Assert.Equal(method, req.Method);
            Assert.Equal("abc", req.Headers["x-token"]);
            Assert.Equal("http://origin.test/", req.Headers["Referer"]);
            // PUT sends the file bytes as the body, typed text/plain for the .txt file; POST wraps
            // them in a multipart form that carries the file name.
            if (method == "PUT")
            {
                Assert.Equal(Content, req.Body);
                Assert.Equal("text/plain", req.Headers["Content-Type"]);
            }
            else
            {
                Assert.StartsWith("multipart/form-data", req.Headers["Content-Type"]);
                Assert.Contains("take.txt", req.BodyText);
                Assert.Contains("swing-data-0123456789", req.BodyText);
            }
            // One entry into and one exit from network activity per upload.
            Assert.Equal((1, 1), (net.Entered, net.Left));
        }

        [Fact]
        public async Task HttpWebRequest_put_takes_a_given_content_type_over_the_file_extension()
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("take.txt", Content));
            // An explicit Content-Type header wins over the type derived from the .txt extension.
            var headers = new Dictionary<string, string> { ["Content-Type"] = "application/x-take" };

            await new FileUploadServiceHttpWebRequestWin32().UploadFileAsync(new Uri(server.BaseUrl), file, headers, "PUT", null);

            Assert.Equal("application/x-take", Assert.Single(server.Requests).Headers["Content-Type"]);
        }

        [Theory]
        [InlineData("GET")]
        [InlineData(null)]
        public async Task HttpWebRequest_rejects_methods_other_than_put_and_post_before_sending(string method)
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("a.bin", Content));

            // Both GET and a null method are refused with NotImplementedException.
            await Assert.ThrowsAsync<NotImplementedException>(() =>
                new FileUploadServiceHttpWebRequestWin32().UploadFileAsync(new Uri(server.BaseUrl), file, null, method, null));
            Assert.Empty(server.Requests);
        }

        [Fact]
        public async Task HttpWebRequest_upload_fails_on_a_server_error()
        {
            using var dir = new TempDir();
            // Status 500 with no content type and no body.
            using var server = new LoopbackHttpServer(_ => (500, null, null));
            var file = new DiskFile(dir.File("a.bin", Content));

            var ex = await Assert.ThrowsAsync<WebException>(() =>
                new FileUploadServiceHttpWebRequestWin32().UploadFileAsync(new Uri(server.BaseUrl), file, null, "PUT", null));
            // ProtocolError means a response came back with an error status, as opposed to a
            // connection failure.
            Assert.Equal(WebExceptionStatus.ProtocolError, ex.Status);
        }

        [Theory]
        [InlineData("HttpWebRequest")]
        [InlineData("HttpClient")]
        [InlineData("WebClient")]
        public async Task Upload_of_a_missing_file_fails_before_any_request(string kind)
        {
            using var dir = new TempDir();
            using var server = Ok();
            // Nothing is ever written at this path, so the file does not exist.
            var missing = new DiskFile(Path.Combine(dir.Path, "gone.bin"));
            // Any kind other than the first two gets the WebClient service.
            IFileUploadService service = kind switch
            {
                "HttpWebRequest" => new FileUploadServiceHttpWebRequestWin32(),
                "HttpClient" => new FileUploadServiceHttpClientWin32(),
                _ => new FileUploadServiceWebClientWin32(),
            };

            // All three services check the file before sending, so the server's request log stays
            // empty.
            await Assert.ThrowsAsync<FileNotFoundException>(() =>
                service.UploadFileAsync(new Uri(server.BaseUrl), missing, null, "PUT", null));
            Assert.Empty(server.Requests);
        }

        [Fact]
        public async Task HttpClient_put_sends_the_raw_file_typed_by_extension_and_reports_progress()
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("clip.mp4", Content));
            var progress = new ListProgress<IDataSendProgress>();

            // One custom header and a progress sink.
            await new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, new Dictionary<string, string> { ["x-a"] = "1" }, "PUT", progress);

            var req = Assert.Single(server.Requests);
            Assert.Equal("PUT", req.Method);
            Assert.Equal(Content, req.Body);
            // With no Content-Type header given, the .mp4 extension maps to video/mp4.
            Assert.Equal("video/mp4", req.Headers["Content-Type"]);
            Assert.Equal("1", req.Headers["x-a"]);
            // The running total in the last progress report equals the 21 bytes sent.
            Assert.Equal(Content.Length, progress.Reports.Last().TotalBytesSent);
        }

        [Fact]
        public async Task HttpClient_post_wraps_the_file_as_one_multipart_part()
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("take.txt", Content));

            await new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, null, "POST", null);

            var req = Assert.Single(server.Requests);
            Assert.StartsWith("multipart/", req.Headers["Content-Type"]);
            // The part names the file through filename= in its headers.
            Assert.Contains("filename=take.txt", req.BodyText);
            Assert.Contains("swing-data-0123456789", req.BodyText);
        }

        [Fact]
        public async Task HttpClient_upload_refuses_another_method_and_sends_nothing()
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("a.bin", Content));

            // PATCH raises ArgumentException here, whereas the HttpWebRequest service throws
            // NotImplementedException for methods it rejects.
            await Assert.ThrowsAsync<ArgumentException>(() =>
                new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, null, "PATCH", null));

            Assert.Empty(server.Requests);
        }

        [Fact]
        public async Task HttpClient_put_takes_a_given_content_type_over_the_file_extension()
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("take.txt", Content));
            var headers = new Dictionary<string, string> { ["Content-Type"] = "application/x-take" };

            await new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, headers, "PUT", null);

            var req = Assert.Single(server.Requests);
            Assert.Equal("application/x-take", req.Headers["Content-Type"]);
            Assert.Equal(Content, req.Body);
        }

        [Fact]
        public async Task HttpClient_upload_fails_on_a_server_error()
        {
            using var dir = new TempDir();
            // A 403 also fails the upload, as HttpRequestException.
            using var server = new LoopbackHttpServer(_ => (403, null, null));
            var file = new DiskFile(dir.File("a.bin", Content));

            await Assert.ThrowsAsync<HttpRequestException>(() =>
                new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, null, "PUT", null));
        }

        [Theory]
        [InlineData(null, "POST")]
        [InlineData("PUT", "PUT")]
        public async Task WebClient_upload_uses_the_given_method_or_post(string method, string expected)
        {
            using var dir = new TempDir();
            using var server = Ok();
            var file = new DiskFile(dir.File("take.txt", Content));

            await new FileUploadServiceWebClientWin32().UploadFileAsync(new Uri(server.BaseUrl), file, new Dictionary<string, string> { ["x-a"] = "1" }, method, null);

            var req = Assert.Single(server.Requests);
            Assert.Equal(expected, req.Method);
            Assert.Equal("1", req.Headers["x-a"]);
            // The body is only checked for containing the content, which holds for either method.
            Assert.Contains("swing-data-0123456789", req.BodyText);
        }
    }

    /// <summary>
    /// Downloads a 20000-byte body and checks the bytes that end up on disk.
    /// </summary>
    public class NetFxDownloadTests
    {
        /// <summary>
        /// The byte cast wraps, so the content repeats 0 to 255; at 20000 bytes it is shorter than
        /// the 50000-byte files placed in the way below.
        /// </summary>
        private static readonly byte[] Content = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Only the HttpClient and WebClient services are shared download cases.
        /// </summary>
        public static IEnumerable<object[]> Services() => new[]
        {
            new object[] { "HttpClient" },
            new object[] { "WebClient" },
        };

        private static IFileDownloadService Create(string kind, INetworkActivityService net) =>
            kind == "HttpClient" ? new FileDownloadServiceHttpClientWin32(net) : new FileDownloadServiceWebClientWin32(net);

        [Theory]
        [MemberData(nameof(Services))]
        public async Task Download_replaces_the_file_in_a_new_folder_and_sends_the_headers(string kind)
        {
            using var dir = new TempDir();
            using var server = new LoopbackHttpServer(_ => (200, "application/octet-stream", Content));
            // The file and its "sub" folder are created and then the whole folder is deleted, so
            // the download starts with neither present and must create the folder.
            var dst = new WritableDiskFile(Path.Combine(dir.Path, "sub", "take.bin"));
            Directory.CreateDirectory(Path.GetDirectoryName(dst.Path));
            File.WriteAllBytes(dst.Path, new byte[50000]);
            Directory.Delete(Path.GetDirectoryName(dst.Path), true);
            var net = new CountingNetworkActivityService();

            await Create(kind, net).DownloadFileAsync(new Uri(server.BaseUrl + "take"), dst, new Dictionary<string, string> { ["x-token"] = "abc" });

            Assert.Equal(Content, File.ReadAllBytes(dst.Path));
            Assert.Equal("abc", Assert.Single(server.Requests).Headers["x-token"]);
            Assert.Equal((1, 1), (net.Entered, net.Left));
        }

        [Fact]
        public async Task Download_over_an_existing_longer_file_leaves_only_the_new_content()
        {
            using var dir = new TempDir();
            using var server = new LoopbackHttpServer(_ => (200, "application/octet-stream", Content));
            // A 50000-byte file of zeros: since writes open with OpenOrCreate, a service that did
            // not truncate would leave 30000 zero bytes after the new 20000.
            var dst = new WritableDiskFile(dir.File("take.bin", new byte[50000]));

            await new FileDownloadServiceHttpClientWin32().DownloadFileAsync(new Uri(server.BaseUrl), dst, null);

            Assert.Equal(Content, File.ReadAllBytes(dst.Path));
        }

        [Fact]
        public async Task HttpClient_download_reports_deltas_that_add_up_to_the_content_length()
        {
            using var dir = new TempDir();
            using var server = new LoopbackHttpServer(_ => (200, "application/octet-stream", Content));
            var dst = new WritableDiskFile(Path.Combine(dir.Path, "take.bin"));
            var progress = new ListProgress<IDataReceiveProgress>();

            await new FileDownloadServiceHttpClientWin32().DownloadFileAsync(new Uri(server.BaseUrl), dst, null, progress);

            Assert.NotEmpty(progress.Reports);
            Assert.All(progress.Reports, p => Assert.Equal(Content.Length, p.TotalBytesExpectedToReceive));
            // Each BytesReceived is a delta, so the reports sum to 20000, while the last report's
            // TotalBytesReceived is the running total.
            Assert.Equal(Content.Length, progress.Reports.Sum(p => p.BytesReceived));
            Assert.Equal(Content.Length, progress.Reports.Last().TotalBytesReceived);
        }

        [Fact]
        public async Task WebClient_download_that_is_cancelled_throws_and_leaves_no_file()
        {
            using var dir = new TempDir();
            var release = new ManualResetEventSlim();
            // The handler holds back its response for up to 5000 ms unless released, so the 200 ms
            // cancellation below fires while the request is still waiting.
            using var server = new LoopbackHttpServer(_ => { release.Wait(5000); return (200, "application/octet-stream", Content); });
            var dst = new WritableDiskFile(Path.Combine(dir.Path, "take.bin"));
            using var cts = new CancellationTokenSource(200);

            // ThrowsAnyAsync also accepts subclasses of OperationCanceledException, such as
            // TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                new FileDownloadServiceWebClientWin32().DownloadFileAsync(new Uri(server.BaseUrl), dst, null, null, cts.Token));
            // Frees the blocked handler at once instead of leaving it waiting out the rest of its
            // 5000 ms.
            release.Set();

            Assert.False(File.Exists(dst.Path));
        }
    }
}
