/*
 * Holds pressure samples together with the filter settings read from a legacy file.
 */
using System.Collections.Generic;
using MelraLin.Utils.Data;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

/// <summary>
/// A POCO version of TelnoRen.Model.PlateMap.PressureData.
/// </summary>
public sealed record LegacyV1_PressureData
{
    public List<LegacyV1_PressureSample> Samples { get; init; } = null!;

    public LegacyV1_PressureDataFilterType FilterType { get; set; }

    public double[]? FilterParameters { get; set; }


    /// <summary>
    /// The grid size comes from the first sample only, and is 0 when there are no samples.
    /// </summary>
    public int Rows => Samples.Count != 0 ? (int) Samples[0].Rows : 0;
    public int Columns => Samples.Count != 0 ? (int) Samples[0].Columns : 0;
    public int Count => Samples.Count;
}
