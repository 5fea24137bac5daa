namespace MelraLin.Video.FFMS2.Interop;

public static unsafe partial class FFMS2
{
    #region FFMS2 opaque handles

    /// <summary>
    /// Opaque native video source; only ever used through a pointer returned by
    /// FFMS_CreateVideoSource and released with FFMS_DestroyVideoSource.
    /// </summary>
    public struct FFMS_VideoSource
    {
    }

    /// <summary>
    /// Opaque native audio source; released with FFMS_DestroyAudioSource.
    /// </summary>
    public struct FFMS_AudioSource
    {
    }

    /// <summary>
    /// Opaque native index of a media file; released with FFMS_DestroyIndex.
    /// </summary>
    public struct FFMS_Index
    {
    }

    /// <summary>
    /// Opaque native indexer; consumed by FFMS_DoIndexing2 or released with FFMS_CancelIndexing.
    /// </summary>
    public struct FFMS_Indexer
    {
    }

    /// <summary>
    /// Opaque native track of an index or source; owned by its index or source, never freed
    /// on its own.
    /// </summary>
    public struct FFMS_Track
    {
    }

    #endregion
}
