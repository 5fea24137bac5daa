/*
 * Result record carrying downloadable component items, a record count and a SAS URI.
 */
using System.Collections.Generic;

namespace MelraLin.MotionCatalyst.DomainModel.Content
{
    public sealed record DownloadableComponentResult
    {
        /// <summary>
        /// Starts as an empty list, so readers need no null check unless an initializer sets it to
        /// null.
        /// </summary>
        public List<DownloadableComponentItem> Items { get; init; } = new List<DownloadableComponentItem>();
        public int Records { get; init; }

        public string SasUri { get; init; }
    }
}
