using MelraLin.Video.Core;

namespace MelraLin.Collect.Core.Video;

/// <summary>
/// Session-local, hand-off-only capability on an unopened video device.
/// Nullable DesiredPixelFormat means "do not reconfigure; keep vendor default."
/// Null on DesiredPixelFormat is the contract value, MUST NOT become a vendor sentinel.
/// </summary>
public interface IPixelFormatSelector
{
    /// <summary>
    /// Formats that may be placed in DesiredPixelFormat before the device opens.
    /// </summary>
    IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormats();
    /// <summary>
    /// Leave null to keep the vendor default format.
    /// </summary>
    ImagePixelFormatEnum? DesiredPixelFormat { get; set; }
}
