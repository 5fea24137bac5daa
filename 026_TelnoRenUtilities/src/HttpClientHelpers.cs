namespace TelnoRen.Utilities;

public static class HttpClientHelpers
{
    /// <summary>
    /// One client is shared by every call, so connections are pooled and reused rather than opened
    /// for each download.
    /// </summary>
    private static readonly HttpClient _client = new();

    /// <summary>
    /// Downloads file from the given <paramref name="uri"/> to the file specified by <paramref name="saveToFile"/>,
    /// while reporting progress of the download to the <paramref name="progress"/> object.
    /// </summary>
    /// <param name="uri">URI to download the file from.</param>
    /// <param name="saveToFile">File to save the downloaded data to.</param>
    /// <param name="progress">Passed progress object will receive values from the interval of [0,1] to represent progress for the download process. Alternatively, if it's null, progress will not be reported.</param>
    /// <param name="cancellationToken">Cancellation token that can be used to cancel the download.</param>
    public static Task DownloadToFile(
        Uri uri,
        FileInfo saveToFile,
        IProgress<float>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Progress and cancellation behave as in the extension method.
        return _client.DownloadToFile(uri, saveToFile, progress, cancellationToken);
    }
}
