/*
 * Result record for downloadable recordings: a SAS URI, a list of items, a record count and an
 * offer block, with the item and offer shapes nested inside it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.MotionCatalyst.DomainModel.Content
{
    public sealed record DownloadableRecordingResult
    {
        public string SasUri { get; init; }

        /// <summary>
        /// Unlike Items in DownloadableComponentResult, this list has no initializer and stays null
        /// unless it is set.
        /// </summary>
        public List<RecordingItem> Items { get; init; }

        public int Records { get; init; }

        public RecordingOffer Offer { get; init; }

        public sealed record RecordingItem
        {
            public string Name { get; init; }

            public string Path { get; init; }

            /// <summary>
            /// Declared as long, so sizes beyond the int range still fit.
            /// </summary>
            public long Size { get; init; }
        }

        /// <summary>
        /// Groups three text fields: header, description and details.
        /// </summary>
        public sealed record RecordingOffer
        {
            public string Header { get; init; }

            public string Description { get; init; }

            public string Details { get; init; }
        }
    }
}
