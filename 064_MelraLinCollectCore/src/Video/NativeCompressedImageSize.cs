namespace MelraLin.Collect.Core.Video;

/// <summary>
///     native compatible structure for ffmpeg
/// </summary>
public readonly record struct NativeCompressedImageSize(ulong BufferSize, NativeImageSize Size);
