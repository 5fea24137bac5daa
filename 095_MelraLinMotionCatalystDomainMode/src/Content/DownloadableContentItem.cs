/*
 * Base record for downloadable content that holds a title, a SAS URI and a blob name.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Content
{
    public abstract record DownloadableContentItem(string Title, string SasUri, string BlobName)
    {
        public string Title { get; init; } = Title;

        public string BlobName { get; init; } = BlobName;

        /// <summary>
        /// Unlike Title and BlobName, SasUri has a public setter, so the URI can be replaced after
        /// the record is created.
        /// </summary>
        public string SasUri { get; set; } = SasUri;
    }
}
