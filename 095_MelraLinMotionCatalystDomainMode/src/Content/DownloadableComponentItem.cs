/*
 * Adds a destination path to a downloadable content item, plus size and SHA-256 values set on
 * creation.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Content;

public sealed record DownloadableComponentItem(string Title, string SasUri, string BlobName, string DestinationPath)
	: DownloadableContentItem(Title, SasUri, BlobName)
{
	public long Size { get; init; }

	public string Sha256 { get; init; } = string.Empty;
}
