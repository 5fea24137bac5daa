/*
 * Holds playback buffering limits with public setters and defaults, so XmlSerializer can store
 * them inside the video settings file; buffering is off by default.
 */
using System;
using System.Xml.Serialization;

namespace MotionCatalyst.Settings.Video;

[Serializable]
public sealed class BufferedPlaybackSettings
{
    public bool Enabled { get; set; } = false;
    public long MaxMemoryPerVideoMB { get; set; } = 200;
    public long GlobalMaxMemoryMB { get; set; } = 500;
    public int LookaheadMs { get; set; } = 750;
    public int LookbehindMs { get; set; } = 750;
}
