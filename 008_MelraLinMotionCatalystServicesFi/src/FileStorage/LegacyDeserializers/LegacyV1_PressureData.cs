/*
 * Pressure recording made of grid samples plus filter settings. Rows and Columns are taken from
 * the first sample and are 0 when there are no samples.
 */
namespace MelraLin.MotionCatalyst.Services.Files.FileStorage.LegacyDeserializers;

public sealed record LegacyV1_PressureData
{
    public List<LegacyV1_PressureSample> Samples { get; init; } = [];
    
    public LegacyV1_PressureDataFilterType FilterType { get; set; }
    public double[] FilterParameters { get; set; } = [];

    public int Rows => Samples.Count != 0 ? Samples[0].Rows : 0;
    public int Columns => Samples.Count != 0 ? Samples[0].Columns : 0;
    public int Count => Samples.Count;
}
