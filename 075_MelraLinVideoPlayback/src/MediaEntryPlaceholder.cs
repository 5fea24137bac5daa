using System;
using System.Collections.Generic;
using System.Threading;
using MelraLin.TimeLine;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;

namespace MelraLin.Video.Playback;

/// <summary>
/// A lightweight placeholder media entry that holds a timeline of the given duration and no actual video data.
/// Disposal and loading are no-ops since placeholders don't load actual media resources.
/// </summary>
public sealed class MediaEntryPlaceholder : IMediaEntry, IDisposable
{
    /// <summary>
    /// Creates a new placeholder media entry with the specified timing parameters.
    /// The timeline is created internally and added to the root group.
    /// </summary>
    /// <param name="rootGroup">Root timeline group where the placeholder timeline will be registered.</param>
    /// <param name="duration">Synthetic duration for the placeholder.</param>
    /// <param name="res">Frame resolution/interval for the placeholder timeline.</param>
    public MediaEntryPlaceholder(ITimeLineGroup rootGroup, TimeSpan duration, TimeSpan res)
    {
        // The empty name and the initializer set Duration and Resolution before the timeline is
        // handed to the group, so it is complete by the time the group receives it.
        TimeLine = new MelraLin.TimeLine.TimeLine(string.Empty)
        {
            Duration = duration,
            Resolution = res
        };
        // The timeline is added to rootGroup here, and nothing in this class removes it, Dispose
        // included. A null rootGroup throws here, after the timeline has already been created.
        rootGroup.Add(TimeLine);
    }

    /// <summary>
    /// Gets or sets whether this media entry is enabled for composition processing.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Gets or sets the render sinks attached to this media entry's timeline.
    /// </summary>
    public IReadOnlyList<IVideoSink>? Sinks { get; set; }

    /// <summary>
    /// Gets the internal timeline representing this placeholder's temporal extent.
    /// </summary>
    public MelraLin.TimeLine.TimeLine TimeLine { get; }

    /// <summary>
    /// Release resources held by this placeholder media entry. Since placeholders don't load
    /// actual media resources, this is a no-op that satisfies the IDisposable contract.
    /// </summary>
    public void Dispose()
    {
        // No resources to dispose - placeholder doesn't load actual media
    }

    /// <summary>
    /// Loads the placeholder (no-op - placeholders don't have real content to load).
    /// </summary>
    public void Load(IProgress<double> progress, CancellationToken cancellationToken)
    {
        // No actual media to load - placeholder just exists in timeline structure
    }
}
