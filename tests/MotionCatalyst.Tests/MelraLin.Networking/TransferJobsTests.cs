/*
 * Checks the transfer jobs and HTTP services: upload and download jobs from their factories,
 * sequential and composite upload runs with merged progress, the download task cache, and the
 * HttpClient-based download and upload services against LoopbackHttpServer. FakeUploadService,
 * FailingUploadService and GatedDownloadService replace the real services so tests control timing
 * and failures. The HTTP tests instead inspect the requests the loopback server recorded. Files
 * come from a TempDir as DiskFile or FileInfo, and ListProgress captures the progress reports.
 */
using System.Text;
using MelraLin.FileSystem;
using MelraLin.Job;
using MelraLin.Networking;
using MelraLin.Networking.Jobs;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinNetworking
{
    public class TransferJobsTests
    {
        private struct Sent : IDataSendProgress
        {
            public long BytesSent { get; set; }
            public long TotalBytesSent { get; set; }
            public long TotalBytesExpectedToSend { get; set; }
        }

        /// <summary>
        /// Records each upload and reports the file as sent in two halves.
        /// </summary>
        private sealed class FakeUploadService : IFileUploadService
        {
            /// <summary>
            /// Returns how many reports the overall progress has received so far. When set, each
            /// upload waits for its report to arrive before going on.
            /// </summary>
            private readonly Func<int> _deliveredReports;
            public List<(Uri url, string path, string method, Dictionary<string, string> headers)> Calls { get; } = new();

            public FakeUploadService(Func<int> deliveredReports = null) { _deliveredReports = deliveredReports; }

            public async Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod,
                IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default)
            {
                // Calls are recorded under a lock because jobs may invoke the service from other
                // threads.
                lock (Calls) Calls.Add((uploadUrl, srcFile.Path, httpMethod, customHeaders));
                // The file is reported in two steps: half = Length / 2, then the full length. For
                // 1000 bytes that gives BytesSent 500 with total 500, then 500 with total 1000.
                // For an odd 5 bytes, the halves are 2 and 3.
                var half = srcFile.Length / 2;
                foreach (var total in new[] { half, srcFile.Length })
                {
                    // The count is taken before reporting, so the wait below can see when this
                    // report arrives.
                    var before = _deliveredReports?.Invoke() ?? 0;
                    progress?.Report(new Sent { BytesSent = total == half ? half : srcFile.Length - half, TotalBytesSent = total, TotalBytesExpectedToSend = srcFile.Length });
                    // Progress<T> posts its reports; wait until this one has come through, so the
                    // next job does not start before it.
                    if (_deliveredReports != null)
                    {
                        // The wait holds the upload until the delivered count grows past the
                        // snapshot.
                        await Wait.Until(() => _deliveredReports() > before);
                    }
                }
            }
        }

        [Fact]
        public async Task Upload_job_forwards_url_method_and_headers_to_the_service_when_started()
        {
            using var dir = new TempDir();
            var service = new FakeUploadService();
            var headers = new Dictionary<string, string> { ["x-a"] = "1" };
            var file = new DiskFile(dir.File("a.bin", new byte[10]));

            var job = new FileUploadJobFactory(service).UploadFile(new Uri("http://127.0.0.1/up"), file, headers, "PUT");

            // Creating the job must not touch the service; the upload only begins on Start.
            Assert.Empty(service.Calls);
            await job.Start();

            var call = Assert.Single(service.Calls);
            Assert.Equal((new Uri("http://127.0.0.1/up"), file.Path, "PUT"), (call.url, call.path, call.method));
            // Same, not Equal: the job is expected to pass the caller's dictionary instance
            // itself.
            Assert.Same(headers, call.headers);
            Assert.Equal(JobState.Done, job.State);
        }

        [Fact]
        public async Task UploadJobsSequentially_runs_in_order_and_offsets_progress_by_earlier_files()
        {
            using var dir = new TempDir();
            var overall = new ListProgress<IDataSendProgress>();
            // The fake waits on the overall report count, so each child report reaches the overall
            // progress before the next upload step.
            var service = new FakeUploadService(() => overall.Reports.Count);
            var factory = new FileUploadJobFactory(service);
            var jobs = new Dictionary<IFileUploadJob, Progress<IDataSendProgress>>();
            foreach (var (name, size) in new[] { ("first.bin", 1000), ("second.bin", 2000) })
            {
                var p = new Progress<IDataSendProgress>();
                // Each job gets its own Progress<T>, mapped to it in the dictionary given to
                // UploadJobsSequentially.
                jobs[factory.UploadFile(new Uri("http://127.0.0.1/" + name), new DiskFile(dir.File(name, new byte[size])), "PUT", p)] = p;
            }

            await FileUploadJobUtilities.UploadJobsSequentially(jobs, overall);

            Assert.Equal(new[] { "first.bin", "second.bin" }, service.Calls.Select(c => Path.GetFileName(c.path)));
            // The first file reports 500 and 1000. The second file's own totals of 1000 and 2000
            // are offset by the 1000 bytes already sent, giving 2000 and 3000, out of 1000 + 2000
            // = 3000 expected.
            Assert.Equal(new long[] { 500, 1000, 2000, 3000 }, overall.Reports.Select(r => r.TotalBytesSent));
            Assert.All(overall.Reports, r => Assert.Equal(3000, r.TotalBytesExpectedToSend));
        }

        [Fact]
        public async Task UploadJobsSequentially_stops_at_a_failing_job()
        {
            using var dir = new TempDir();
            var failing = new FailingUploadService();
            var factory = new FileUploadJobFactory(failing);
            var jobs = new Dictionary<IFileUploadJob, Progress<IDataSendProgress>>();
            foreach (var name in new[] { "a.bin", "b.bin" })
            {
                var p = new Progress<IDataSendProgress>();
                jobs[factory.UploadFile(new Uri("http://127.0.0.1/" + name), new DiskFile(dir.File(name, new byte[4])), "PUT", p)] = p;
            }

            // The first job's IOException ends the run, so the second job is never started and the
            // service sees one call.
            await Assert.ThrowsAsync<IOException>(() => FileUploadJobUtilities.UploadJobsSequentially(jobs, new ListProgress<IDataSendProgress>()));
            Assert.Equal(1, failing.Calls);
        }

        private sealed class FailingUploadService : IFileUploadService
        {
            public int Calls;
            public Task UploadFileAsync(Uri uploadUrl, IFile srcFile, Dictionary<string, string> customHeaders, string httpMethod,
                IProgress<IDataSendProgress> progress = null, CancellationToken cancellationToken = default)
            {
                // The method is not async, so the exception is thrown by the call itself rather
                // than through a faulted task.
                Calls++;
                throw new IOException("upload failed");
            }
        }

        [Fact]
        public async Task MultiFileUploadCompositeJob_sums_the_children_into_one_progress()
        {
            using var dir = new TempDir();
            var overall = new ListProgress<IDataSendProgress>();
            var factory = new FileUploadJobFactory(new FakeUploadService());
            var composite = new MultiFileUploadCompositeJob(overall);
            // AddJob takes a function from the child's progress to a job, so the composite can
            // attach its own progress to each child.
            composite.AddJob(p => factory.UploadFile(new Uri("http://127.0.0.1/a"), new DiskFile(dir.File("a.bin", new byte[100])), "PUT", p));
            composite.AddJob(p => factory.UploadFile(new Uri("http://127.0.0.1/b"), new DiskFile(dir.File("b.bin", new byte[300])), "PUT", p));

            await composite.Start();
            // Child reports pass through each child's Progress<T>, which may deliver them after
            // Start has finished, so the test waits for all four: two per file.
            await Wait.Until(() => { lock (overall.Reports) return overall.Reports.Count == 4; });

            lock (overall.Reports)
            {
                // The totals are 100 + 300 = 400. The deltas 50 + 50 + 150 + 150 also sum to 400,
                // so no report is lost or counted twice.
                Assert.Equal(400, overall.Reports.Max(r => r.TotalBytesSent));
                Assert.Equal(400, overall.Reports.Sum(r => r.BytesSent));
                Assert.All(overall.Reports, r => Assert.Equal(400, r.TotalBytesExpectedToSend));
            }
        }

        private sealed class GatedDownloadService : IFileDownloadService
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps SetResult from running the awaiting downloads
            /// inline on the test's thread.
            /// </summary>
            public readonly TaskCompletionSource Gate = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public int Calls;

            public Task DownloadFileAsync(Uri downloadUrl, IFile fileDestinationPath, Dictionary<string, string> customHeaders,
                IProgress<IDataReceiveProgress> progress = null, CancellationToken cancellationToken = default)
            {
                // Interlocked keeps the count right if the cache calls in from several threads.
                Interlocked.Increment(ref Calls);
                return Gate.Task;
            }
        }

        [Fact]
        public async Task Download_task_cache_shares_a_running_download_and_starts_fresh_afterwards()
        {
            var inner = new GatedDownloadService();
            var cache = new FileDownloadServiceTaskCache(inner);
            var url = new Uri("http://127.0.0.1/file");

            var first = cache.DownloadFileAsync(url, new DiskFile("/tmp/x/a"), null, null);
            var second = cache.DownloadFileAsync(url, new DiskFile("/tmp/x/a"), null, null);
            var otherPath = cache.DownloadFileAsync(url, new DiskFile("/tmp/x/b"), null, null);

            // The first two calls share the same URL and path and are expected to share one
            // running download. The other path starts its own, giving 2 calls.
            Assert.Equal(2, inner.Calls);
            inner.Gate.SetResult();
            await Task.WhenAll(first, second, otherPath);

            // Once the earlier downloads have finished, the same URL and path start a fresh
            // download, bringing the count to 3.
            await cache.DownloadFileAsync(url, new DiskFile("/tmp/x/a"), null, null);
            Assert.Equal(3, inner.Calls);
        }

        [Fact]
        public async Task Http_download_writes_the_body_sends_headers_and_reports_deltas()
        {
            // Multiplying by 7 before truncating to a byte gives varied content, so a misplaced or
            // repeated block is caught.
            var content = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
            using var server = new LoopbackHttpServer(_ => (200, "application/octet-stream", content));
            using var dir = new TempDir();
            // The "sub" folder does not exist yet, so the download must create it before writing
            // the file.
            var target = new FileInfo(Path.Combine(dir.Path, "sub", "out.bin"));
            var progress = new ListProgress<IDataReceiveProgress>();
            var activity = new CountingNetworkActivityService();

            await new FileDownloadServiceHttpClientWin32(activity).DownloadFileAsync(new Uri(server.BaseUrl + "f.bin"), target,
                new Dictionary<string, string> { ["X-Token"] = "t1" }, FileMode.Create, progress);

            Assert.Equal(content, File.ReadAllBytes(target.FullName));
            Assert.Equal("t1", server.Requests.Single().Headers["X-Token"]);
            // Summing BytesReceived gives the file length, which shows each report carries only
            // the bytes since the previous one.
            Assert.Equal(content.Length, progress.Reports.Sum(r => r.BytesReceived));
            Assert.Equal(content.Length, progress.Reports.Last().TotalBytesReceived);
            Assert.All(progress.Reports, r => Assert.Equal(content.Length, r.TotalBytesExpectedToReceive));
            // The activity service is entered and left exactly once for the whole download.
            Assert.Equal((1, 1), (activity.Entered, activity.Left));
        }

        [Fact]
        public async Task Http_download_of_an_error_status_throws_and_keeps_the_file()
        {
            using var server = new LoopbackHttpServer(_ => (404, "text/plain", Encoding.UTF8.GetBytes("not found")));
            using var dir = new TempDir();
            // The target already holds three bytes. After the 404 they must still be there, so the
            // error is raised before the file is opened for writing.
            var target = new FileInfo(dir.File("out.bin", new byte[] { 1, 2, 3 }));

            await Assert.ThrowsAsync<HttpRequestException>(() =>
                new FileDownloadServiceHttpClientWin32().DownloadFileAsync(new Uri(server.BaseUrl + "f.bin"), target, null));

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(target.FullName));
        }

        [Fact]
        public async Task Download_job_from_the_factory_saves_to_the_IFile_path()
        {
            var content = Encoding.UTF8.GetBytes("hello download");
            using var server = new LoopbackHttpServer(_ => (200, "text/plain", content));
            using var dir = new TempDir();
            var file = new DiskFile(Path.Combine(dir.Path, "out.txt"));

            var job = new FileDownloadJobFactory(new FileDownloadServiceHttpClientWin32()).DownloadFile(new Uri(server.BaseUrl + "x"), file);
            await job.Start();

            Assert.Equal(content, File.ReadAllBytes(file.Path));
        }

        [Fact]
        public async Task Http_upload_PUT_sends_the_file_with_its_type_headers_and_length()
        {
            using var server = new LoopbackHttpServer(_ => (201, null, null));
            using var dir = new TempDir();
            var bytes = Encoding.UTF8.GetBytes("some text to upload");
            var src = new FileInfo(dir.File("note.txt", bytes));
            var progress = new ListProgress<IDataSendProgress>();

            await new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl + "blob"), src,
                new Dictionary<string, string> { ["x-ms-blob-type"] = "BlockBlob" }, "PUT", progress);

            var request = server.Requests.Single();
            Assert.Equal("PUT", request.Method);
            Assert.Equal(bytes, request.Body);
            // The Content-Type is expected to come from the ".txt" extension.
            Assert.Equal("text/plain", request.Headers["Content-Type"]);
            Assert.Equal(bytes.Length.ToString(), request.Headers["Content-Length"]);
            Assert.Equal("BlockBlob", request.Headers["x-ms-blob-type"]);
            Assert.Equal(bytes.Length, progress.Reports.Last().TotalBytesSent);
        }

        [Fact]
        public async Task Http_upload_POST_wraps_the_file_in_a_multipart_body()
        {
            using var server = new LoopbackHttpServer(_ => (200, null, null));
            using var dir = new TempDir();
            var src = new FileInfo(dir.File("data.csv", Encoding.UTF8.GetBytes("a,b\n1,2\n")));

            await new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl + "form"), src, null, "POST");

            var request = server.Requests.Single();
            Assert.Equal("POST", request.Method);
            // POST sends multipart/mixed, unlike the multipart/form-data built by
            // MultiPartFormUploadHelper. The filename appears without quotes.
            Assert.StartsWith("multipart/mixed", request.Headers["Content-Type"]);
            Assert.Contains("filename=data.csv", request.BodyText);
            Assert.Contains("a,b\n1,2\n", request.BodyText);
        }

        [Fact]
        public async Task Http_upload_through_the_job_factory_takes_the_IFile_and_fails_on_an_error_status()
        {
            using var server = new LoopbackHttpServer(_ => (500, null, null));
            using var dir = new TempDir();
            var file = new DiskFile(dir.File("a.txt", new byte[] { 65 }));
            var job = new FileUploadJobFactory(new FileUploadServiceHttpClientWin32()).UploadFile(new Uri(server.BaseUrl + "b"), file, "PUT");

            // The 500 status surfaces from job.Start as HttpRequestException, after one request
            // was sent.
            await Assert.ThrowsAsync<HttpRequestException>(() => job.Start());
            Assert.Single(server.Requests);
        }

        [Fact]
        public async Task Http_upload_method_match_is_case_sensitive_and_anything_else_is_refused_unsent()
        {
            const string method = "put";
            using var server = new LoopbackHttpServer(_ => (200, null, null));
            using var dir = new TempDir();
            var src = new FileInfo(dir.File("a.txt", new byte[] { 1 }));

            // Lowercase "put" matches neither accepted method, so an ArgumentException is thrown
            // before any request goes out.
            await Assert.ThrowsAsync<ArgumentException>(() =>
                new FileUploadServiceHttpClientWin32().UploadFileAsync(new Uri(server.BaseUrl + "b"), src, null, method));

            Assert.Empty(server.Requests);
        }
    }
}
