/*
 * Bundles one foot's optional outline analysis, pressure island and pressure statistics.
 */
using System.Runtime.CompilerServices;
using MelraLin.Collect.Core.PressurePad;

namespace TelnoRen.Model.Interfaces.Analysis.FootPrints;

public sealed class FootPrint
{
    public FootprintOutlineAnalysis? OutlineAnalysis { get; set; }

    public bool HasData
    {
        get
        {
            // PressureData is read once into a local, so the result is true only for a non-null
            // island that holds at least one sample.
            var data = PressureData;
            return data != null && data.Samples.Count > 0;
        }
    }

    public PressureIsland? PressureData { get; set; }

    public PressureStats? PressureStats { get; set; }
}
