namespace MelraLin.Video.Playback;

/// <summary>
/// Direction suggestion for speculative decode.
/// </summary>
public enum DecodeDirection
{
    /// <summary>Decode ahead of current playback position.</summary>
    Forward,

    /// <summary>Decode behind current playback position.</summary>
    Backward,

    /// <summary>Decode in both directions.</summary>
    Bidirectional,
}
