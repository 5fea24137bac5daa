/*
 * Remembers the media types and stream capability tables found for each DirectShow source, keyed
 * by its identifier, so any source object with the same identifier can reuse them.
 */
using DirectShowLib;
using MelraLin.Collect.Core.Video;
using System.Collections.Concurrent;
using System.Collections.Generic;


namespace MelraLin.Video.DirectShow;

public static class DirectShowDeviceCache
{
    public static void Add(VideoSourceDirectShow videoSource, IDictionary<int, MediaTypeDS> mediaTypes, System.Collections.Generic.Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
    {
        // Indexer assignment overwrites any entry already stored for that identifier, so the
        // latest Add wins.
        Cache[(VideoSourceIdentifier)videoSource] = (mediaTypes, videoStreamConfigCaps);
    }

    // videoSource: any DirectShow source (this part's or 064's VideoSourceDirectShow); only its identifier is used.
    public static bool TryGet(
        VideoSource videoSource,
        out IDictionary<int, MediaTypeDS> mediaTypes,
        out System.Collections.Generic.Dictionary<int, VideoStreamConfigCaps> videoStreamConfigCaps)
    {
        // Nulling both outputs first makes a miss return false with nulls.
        mediaTypes = null;
        videoStreamConfigCaps = null;

        if (Cache.TryGetValue((VideoSourceIdentifier)videoSource, out var data))
        {
            mediaTypes = data.MediaTypes;
            videoStreamConfigCaps = data.VideoStreamConfigCaps;
            return true;
        }

        return false;
    }

    /// <summary>
    /// A concurrent dictionary lets Add and TryGet run on different threads without locking.
    /// </summary>
    static ConcurrentDictionary<VideoSourceIdentifier, (IDictionary<int, MediaTypeDS> MediaTypes, System.Collections.Generic.Dictionary<int, VideoStreamConfigCaps> VideoStreamConfigCaps)> Cache { get; } = new();
}
