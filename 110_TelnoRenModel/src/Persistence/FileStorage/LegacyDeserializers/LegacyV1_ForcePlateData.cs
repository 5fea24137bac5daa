using System.Collections.Generic;
using MelraLin.Utils.Data;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

/// <summary>
/// A POCO record version of TelnoRen.Model.ForcePlateData.
/// </summary>
public sealed record LegacyV1_ForcePlateData
{
    /// <summary>
    /// Force plate channel data.
    /// </summary>
    public required Dictionary<int, List<LegacyV1_DataInfo>> ChannelData { get; init; }

    /// <summary>
    /// Number of samples.
    /// </summary>
    public required int Count { get; init; }

    /// <summary>
    /// Device type.
    /// </summary>
    public required LegacyV1_ForcePlateDeviceType ForcePlateType { get; init; }

    /// <summary>
    /// Stored as read from the file, with no unit conversion.
    /// </summary>
    public required double PersonWeight { get; init; }
}
