using System;

namespace TelnoRen.Model.DataSharing;

/// <summary>
/// Short-lived Data Lake credential returned by the Data API. IssuedAt is the server's Date header,
/// if one was sent.
/// </summary>
internal sealed record DataLakeUploadToken(
    Uri DfsUri,
    string SasQueryParameters,
    string FileSystem,
    DateTimeOffset? IssuedAt)
{
    // The SAS query is a credential, so it is kept out of the text form.
    public override string ToString() =>
        $"DataLakeUploadToken {{ DfsUri = {DfsUri}, FileSystem = {FileSystem}, IssuedAt = {IssuedAt:u}, SasQueryParameters = (left out) }}";
}
