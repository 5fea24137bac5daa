/*
 * Exercises small networking rules one at a time: query-string parsing, best-fit thumbnail choice,
 * the Facebook OAuth browser parser, network-activity scopes, send-progress fractions, chunked
 * file-to-stream copies and the multipart form builder. Each test builds its input in memory or in
 * a TempDir, calls one helper and checks the result with xUnit assertions. The file-based tests go
 * through DiskFile, and ListProgress records their progress, so every report is seen in the order
 * it was made. No test shares state with another.
 */
using MelraLin.Networking;
using MelraLin.Networking.Extensions;
using MelraLin.Networking.Facebook;
using MelraLin.Networking.Http;
using MelraLin.Networking.OAuth;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Types;
using Xunit;

namespace MotionCatalyst.Tests.MelraLinNetworking
{
    public class NetworkingRulesTests
    {
        /// <summary>
        /// A leading '?' is skipped, a bare "flag" with no '=' is dropped, "%20" decodes to a space
        /// and a repeated key keeps its last value. "a=b=c" comes back unchanged whichever '='
        /// splits it, and an empty query yields no pairs.
        /// </summary>
        [Theory]
        [InlineData("?a=1&b=2", "a=1;b=2")]
        [InlineData("a=1&flag&b=x%20y", "a=1;b=x y")]
        [InlineData("a=1&a=2", "a=2")]
        [InlineData("a=b=c", "a=b=c")]
        [InlineData("", "")]
        public void ParseQueryString_splits_pairs_drops_keys_without_value_and_keeps_last(string query, string expected)
        {
            var parsed = UriUtilities.ParseQueryString(query);

            // Joining the pairs with ';' in enumeration order turns the result into one string, so
            // each case also checks the order of the pairs.
            Assert.Equal(expected, string.Join(";", parsed.Select(p => p.Key + "=" + p.Value)));
        }

        /// <summary>
        /// Tests set Height to 1, so each thumbnail's pixel count is simply its Width.
        /// </summary>
        private sealed class Thumb : IThumbnail
        {
            public int Width { get; set; }
            public int Height { get; set; }
        }

        [Theory]
        // bounds 10x10 = 100 px: the closest is 90; the next bigger 150 is < 200, so it wins.
        [InlineData(new[] { 90, 150, 400 }, 150)]
        // the next bigger 200 is >= twice the bounds, so the closer smaller one stays.
        [InlineData(new[] { 90, 200, 400 }, 90)]
        // a best match at least as large as the bounds is kept as is.
        [InlineData(new[] { 50, 110, 400 }, 110)]
        // the largest is the closest and smaller: nothing bigger to move to.
        [InlineData(new[] { 10, 60 }, 60)]
        public void SelectBestFitThumbnail_prefers_closest_then_next_bigger_below_twice_the_bounds(int[] pixelCounts, int expectedPixels)
        {
            // With Height fixed at 1, a pixel count of 150 becomes a 150x1 thumbnail, and the
            // Width*Height assertion reads the chosen count back.
            var thumbs = pixelCounts.Select(p => new Thumb { Width = p, Height = 1 }).ToList();

            // Size(10, 10) gives the 100-pixel bounds that the case comments above reason from.
            var best = SelectBestFit.SelectBestFitThumbnail(thumbs, new Size(10, 10));

            Assert.Equal(expectedPixels, best.Width * best.Height);
        }

        [Fact]
        public void SelectBestFitThumbnail_gives_default_for_null_or_empty()
        {
            // The type argument is written out because a null list gives the compiler nothing to
            // infer T from.
            Assert.Null(SelectBestFit.SelectBestFitThumbnail<Thumb>(null, new Size(10, 10)));
            Assert.Null(SelectBestFit.SelectBestFitThumbnail(new List<Thumb>(), new Size(10, 10)));
        }

        [Fact]
        public void Facebook_parser_reads_the_token_from_the_fragment_and_closes_only_then()
        {
            var parser = new OAuthBrowserParserFacebook(new FacebookCredentialsTelnoRen());

            // The success page with the token only in the query, not the fragment, keeps the
            // browser open and sets no token.
            Assert.Equal(BrowserNavigatedAction.None, parser.OnNavigated(new Uri("http://www.facebook.com/connect/login_success.html?x=1")));
            Assert.Null(parser.AccessToken);

            // Here access_token sits in the fragment after '#'; the test checks only the token,
            // not expires_in.
            var action = parser.OnNavigated(new Uri("http://www.facebook.com/connect/login_success.html#access_token=abc123&expires_in=3600"));

            Assert.Equal(BrowserNavigatedAction.Close, action);
            Assert.Equal("abc123", parser.AccessToken);
            // After sign-in, navigating to r.php is expected to be cancelled while login.php
            // passes through untouched.
            Assert.Equal(BrowserNavigationAction.Cancel, parser.OnNavigating(new Uri("https://www.facebook.com/r.php")));
            Assert.Equal(BrowserNavigationAction.None, parser.OnNavigating(new Uri("https://www.facebook.com/login.php")));
        }

        [Fact]
        public void CreateScope_enters_at_once_and_leaves_on_dispose_and_is_a_no_op_without_service()
        {
            var service = new CountingNetworkActivityService();

            // Entering happens when the scope is created, so the count is already 1 inside the
            // using block.
            using (service.CreateScope())
            {
                Assert.Equal((1, 0), (service.Entered, service.Left));
            }

            // Disposing the scope adds the single leave call. The next line calls CreateScope on a
            // null service and expects neither it nor Dispose to throw.
            Assert.Equal((1, 1), (service.Entered, service.Left));
            ((INetworkActivityService)null).CreateScope().Dispose();
        }

        private struct Sent : IDataSendProgress
        {
            public long BytesSent { get; set; }
            public long TotalBytesSent { get; set; }
            public long TotalBytesExpectedToSend { get; set; }
        }

        [Fact]
        public void Progress_fraction_is_sent_over_expected_and_zero_for_null()
        {
            // 250 sent of 1000 expected gives 250 / 1000 = 0.25.
            Assert.Equal(0.25, new Sent { TotalBytesSent = 250, TotalBytesExpectedToSend = 1000 }.Progress());
            // The cast gives the null a static type, so the Progress extension can be resolved on
            // it; a null progress is expected to read as 0.
            Assert.Equal(0.0, ((IDataSendProgress)null).Progress());
        }

        /// <summary>
        /// A 150 KB file reports at 64 KB, 128 KB and then at its end, after the last 22 KB chunk.
        /// A zero-byte file copies nothing and reports nothing.
        /// </summary>
        [Theory]
        [InlineData(150 * 1024, new long[] { 64 * 1024, 128 * 1024, 150 * 1024 })]
        [InlineData(0, new long[0])]
        public async Task WriteFileToStreamWithProgress_reports_after_each_64KB_chunk(int size, long[] expectedTotals)
        {
            using var dir = new TempDir();
            // Bytes run 0..255 repeatedly, so a chunk written out of place or twice breaks the
            // content equality check.
            var content = Enumerable.Range(0, size).Select(i => (byte)i).ToArray();
            var file = new DiskFile(dir.File("data.bin", content));
            var progress = new ListProgress<IDataSendProgress>();
            using var target = new MemoryStream();

            await file.WriteFileToStreamWithProgress(target, progress);

            Assert.Equal(content, target.ToArray());
            Assert.Equal(expectedTotals, progress.Reports.Select(r => r.TotalBytesSent));
            // Every report carries the whole file size as its expected total, not the size of its
            // chunk.
            Assert.All(progress.Reports, r => Assert.Equal(size, r.TotalBytesExpectedToSend));
        }

        [Fact]
        public async Task WriteFileToStreamWithProgress2_reports_each_step_as_the_change_since_the_last()
        {
            using var dir = new TempDir();
            var content = new byte[10000];
            var file = new DiskFile(dir.File("data.bin", content));
            var progress = new ListProgress<IDataSendProgress>();
            using var target = new MemoryStream();

            await file.WriteFileToStreamWithProgress2(target, progress);

            Assert.Equal(10000, target.Length);
            // With 4096-byte steps over 10000 bytes, the totals are 4096, 8192 and 10000. The last
            // step is only 10000 - 8192 = 1808 bytes, as the BytesSent line below expects.
            Assert.Equal(new long[] { 4096, 8192, 10000 }, progress.Reports.Select(r => r.TotalBytesSent));
            Assert.Equal(new long[] { 4096, 4096, 1808 }, progress.Reports.Select(r => r.BytesSent));
            Assert.All(progress.Reports, r => Assert.Equal(10000, r.TotalBytesExpectedToSend));
        }

        [Fact]
        public async Task Multipart_form_declares_exactly_the_bytes_its_parts_write()
        {
            using var dir = new TempDir();
            var file = new DiskFile(dir.File("clip.png", new byte[] { 1, 2, 3, 4, 5 }));

            var form = MultiPartFormUploadHelper.GenerateMultiPartUploadFormForFile(file);

            using var body = new MemoryStream();
            // Parts are written in order into one stream with no progress, giving exactly the
            // request body a sender would produce.
            foreach (var part in form.PostContentParts)
            {
                await part.WriteToStream(body, null, CancellationToken.None);
            }

            var text = System.Text.Encoding.ASCII.GetString(body.ToArray());
            // The boundary is the rest of the content type after "boundary=", which lets the
            // end-of-body check rebuild the closing delimiter.
            var boundary = form.ContentType.Substring(form.ContentType.IndexOf("boundary=", StringComparison.Ordinal) + "boundary=".Length);
            Assert.StartsWith("multipart/form-data; boundary=", form.ContentType);
            // The declared ContentLength must match the bytes the parts actually wrote, or a
            // request sent with that header would be cut short or padded.
            Assert.Equal(form.ContentLength, body.Length);
            Assert.Contains("filename=\"clip.png\"", text);
            Assert.Contains("Content-Type: image/png", text);
            Assert.EndsWith("\r\n--" + boundary + "--\r\n", text);
        }
    }
}
