using System.Net;
using System.Net.Sockets;
using MelraLin.FileSystem;
using MelraLin.Networking;

namespace MotionCatalyst.Tests.MelraLinNetworking
{
    /// <summary>
    /// A file on disk seen through IFile; only what the networking code reads is filled in.
    /// </summary>
    internal sealed class DiskFile : IFile
    {
        public DiskFile(string path) { Path = path; }

        public string Path { get; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Extension => System.IO.Path.GetExtension(Path);
        /// <summary>
        /// Length is read from disk on each access, so it reflects content written after the
        /// DiskFile was made. It throws if the file does not exist.
        /// </summary>
        public long Length => new FileInfo(Path).Length;
        /// <summary>
        /// Members the networking code never touches throw NotSupportedException instead of
        /// pretending to work.
        /// </summary>
        public IFolder Directory => throw new NotSupportedException();

        public bool Exists() => File.Exists(Path);
        /// <summary>
        /// Read opens the file read-only. Any other access uses FileMode.Create, which creates the
        /// file or truncates it, so writers always start from an empty file.
        /// </summary>
        public Task<Stream> OpenAsync(MelraLin.FileSystem.FileAccess fileAccess) =>
            Task.FromResult<Stream>(fileAccess == MelraLin.FileSystem.FileAccess.Read ? File.OpenRead(Path) : File.Open(Path, FileMode.Create));
        public Task CopyAsync(IFile dstFile) => throw new NotSupportedException();
        public Task CreateAsync(CreationCollisionOption option = CreationCollisionOption.None) => throw new NotSupportedException();
        public Task DeleteAsync() => throw new NotSupportedException();
        public void Move(IFile destFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists) => throw new NotSupportedException();
        public Task MoveAsync(IFile dstFile, MoveCollisionOption collisionOption = MoveCollisionOption.FailIfExists) => throw new NotSupportedException();
        /// <summary>
        /// Two files are equal when their path strings match exactly, with case counting.
        /// </summary>
        public bool Equals(IFile other) => other != null && other.Path == Path;
    }

    /// <summary>
    /// Progress that records each report on the reporting thread, unlike Progress&lt;T&gt;.
    /// </summary>
    internal sealed class ListProgress<T> : IProgress<T>
    {
        public List<T> Reports { get; } = new();
        /// <summary>
        /// Locking the list lets reports arrive from several threads. Readers that enumerate while
        /// reports may still come in take the same lock.
        /// </summary>
        public void Report(T value) { lock (Reports) Reports.Add(value); }
    }

    internal sealed class TempDir : IDisposable
    {
        public TempDir() { Directory.CreateDirectory(Path); }
        /// <summary>
        /// The initializer runs before the constructor body, so Path already holds the unique
        /// "mc_net_" + GUID folder when the constructor creates it.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mc_net_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// File only builds a path inside the folder. Content is written only when given, so a
        /// caller can also get a path for a file, or a folder, that the code under test creates.
        /// </summary>
        public string File(string name, byte[] content = null)
        {
            var p = System.IO.Path.Combine(Path, name);
            if (content != null) System.IO.File.WriteAllBytes(p, content);
            return p;
        }
        /// <summary>
        /// Delete errors are swallowed, so a handle still open on a file cannot fail a test during
        /// cleanup.
        /// </summary>
        public void Dispose() { try { Directory.Delete(Path, true); } catch { } }
    }

    /// <summary>
    /// One recorded request of the loopback server.
    /// </summary>
    internal sealed class RecordedRequest
    {
        public string Method { get; init; }
        public string RawUrl { get; init; }
        public Dictionary<string, string> Headers { get; init; }
        public byte[] Body { get; init; }
        public string BodyText => System.Text.Encoding.UTF8.GetString(Body);
    }

    /// <summary>
    /// HttpListener on 127.0.0.1 at a free port; each request is recorded and answered by the
    /// handler (status, content type, body).
    /// </summary>
    internal sealed class LoopbackHttpServer : IDisposable
    {
        /// <summary>
        /// The field is not readonly because a failed start replaces the listener with a fresh one.
        /// </summary>
        private HttpListener _listener = new();
        private readonly Func<RecordedRequest, (int status, string contentType, byte[] body)> _handler;
        private readonly Task _loop;

        public LoopbackHttpServer(Func<RecordedRequest, (int status, string contentType, byte[] body)> handler)
        {
            _handler = handler;
            // The probed port can be taken by a test running alongside before the listener binds it: probe again.
            for (var attempt = 1; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = $"http://127.0.0.1:{port}/";
                _listener.Prefixes.Add(BaseUrl);
                try { _listener.Start(); break; }
                catch (HttpListenerException) when (attempt < 5) { _listener.Close(); _listener = new HttpListener(); }
            }
            // The accept loop only starts once a listener is running, so IsListening is true on
            // its first check.
            _loop = Task.Run(Loop);
        }

        public string BaseUrl { get; }
        /// <summary>
        /// Requests are added under a lock from the loop task. Tests read them after their awaited
        /// call has got its response.
        /// </summary>
        public List<RecordedRequest> Requests { get; } = new();

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Closing the listener makes GetContextAsync throw, which ends the loop quietly.
                try { ctx = await _listener.GetContextAsync(); }
                catch { return; }

                using var ms = new MemoryStream();
                // The whole body is read before the handler runs, so the handler and the tests see
                // the complete upload.
                await ctx.Request.InputStream.CopyToAsync(ms);
                var rec = new RecordedRequest
                {
                    Method = ctx.Request.HttpMethod,
                    RawUrl = ctx.Request.RawUrl,
                    Headers = ctx.Request.Headers.AllKeys.ToDictionary(k => k, k => ctx.Request.Headers[k], StringComparer.OrdinalIgnoreCase),
                    Body = ms.ToArray()
                };
                lock (Requests) Requests.Add(rec);

                // The handler runs on the loop task, so requests are answered one at a time, in
                // arrival order.
                var (status, contentType, body) = _handler(rec);
                ctx.Response.StatusCode = status;
                if (contentType != null) ctx.Response.ContentType = contentType;
                // A null body is sent as zero length. The length is set before any writing so the
                // response is not chunked.
                ctx.Response.ContentLength64 = body?.Length ?? 0;
                if (body != null && body.Length > 0) await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        }

        // Close alone: Stop followed by Close releases the prefixes twice, and the second release binds the port again
        // (failing when another test holds it by then).
        public void Dispose() => _listener.Close();
    }

    internal sealed class CountingNetworkActivityService : INetworkActivityService
    {
        public int Entered;
        public int Left;
        /// <summary>
        /// The counters are plain fields, so tests can read both at once, for example (Entered,
        /// Left) == (1, 1).
        /// </summary>
        public void EnterActivity() => Entered++;
        public void LeaveActivity() => Left++;
    }
}
