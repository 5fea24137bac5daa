/*
 * Describes downloadable content: a URI string, recording items with name, path and size, a record
 * count and optional offer texts, all init-only.
 */
using System.Collections.Generic;
using System.IO;

namespace MelraLin.MotionCatalyst.DomainModel.Content;

public sealed record DownloadableContentResult
{
    public string? SasUri { get; init; }
    public List<RecordingItem>? Items { get; init; }
    /// <summary>
    /// Set on its own; nothing here ties it to Items.Count.
    /// </summary>
    public int Records { get; init; }
    
    public RecordingOffer? Offer { get; init; }

    public sealed record RecordingItem
    {
        public string? Name { get; init; }
        public string? Path { get; init; }
        public long Size { get; init; }
    }

    public sealed record RecordingOffer
    {
        public string? Header { get; init; }
        public string? Description { get; init; }
        public string? Details { get; init; }
    }
}
