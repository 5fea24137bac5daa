/*
 * Concrete downloadable recording that adds nothing beyond the base title, SAS URI and blob name.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Content
{
    public sealed record DownloadableRecordingItem(string Title, string SasUri, string BlobName)
        : DownloadableContentItem(Title, SasUri, BlobName);
}
