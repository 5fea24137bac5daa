namespace TelnoRen.Utilities;

public static class HttpClientExtensions
{
    /// <summary>
    /// Downloads file from the given <paramref name="uri"/> to the file specified by <paramref name="saveToFile"/>,
    /// while reporting progress of the download to the <paramref name="progress"/> object.
    /// </summary>
    /// <param name="client">HttpClient instance.</param>
    /// <param name="uri">URI to download the file from.</param>
    /// <param name="saveToFile">File to save the downloaded data to.</param>
    /// <param name="progress">Passed progress object will receive values from the interval of [0,1] to represent progress for the download process. Alternatively, if it's null, progress will not be reported.</param>
    /// <param name="cancellationToken">Cancellation token that can be used to cancel the download.</param>
    public static async Task DownloadToFile(
        this HttpClient client,
        Uri uri,
        FileInfo saveToFile,
        IProgress<float>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // ResponseHeadersRead returns once headers arrive, so the body is streamed to disk rather
        // than buffered in memory first.
        using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            response.EnsureSuccessStatusCode();
            var contentLength = response.Content.Headers.ContentLength;
            await using (var streamToReadFrom = await response.Content.ReadAsStreamAsync(cancellationToken))
            await using (var streamToWriteTo = saveToFile.Create())
            {
                // Without a known length no fraction can be computed, so the copy runs without
                // progress.
                if (progress == null || !contentLength.HasValue)
                {
                    await streamToReadFrom.CopyToAsync(streamToWriteTo, cancellationToken);
                }
                else
                {
                    // Turns bytes copied into a fraction, e.g. 512 of 2048 bytes reports 0.25.
                    var relativeProgress = new Progress<long>(totalBytes => progress.Report((float)totalBytes / contentLength.Value));
                    await streamToReadFrom.CopyToAsync(streamToWriteTo, progress: relativeProgress, cancellationToken: cancellationToken);
                    // The caller always sees 1 once the copy has finished.
                    progress.Report(1);
                }
            }
        }
    }

    public static async Task<long?> GetContentLength(
        this HttpClient client,
        Uri uri,
        CancellationToken cancellationToken = default)
    {
        // Only the headers are read, so the length is known without downloading the body. Null
        // when the server sends no Content-Length.
        using (var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            return response.Content.Headers.ContentLength;
        }
    }
}
