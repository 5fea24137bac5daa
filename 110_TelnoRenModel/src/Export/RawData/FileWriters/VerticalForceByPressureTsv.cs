/*
 * Exports vertical force derived from pressure-pad samples to a tab-separated file, in pound-force
 * or newtons depending on the general settings' unit system. Write checks its inputs and returns
 * without creating a file when there is no pad layout or there are no filtered samples. It also
 * returns early when the force cannot be calculated. Otherwise GetData computes the force series
 * and maps it to the unit-specific record type.
 */
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;

using MotionCatalyst.Settings.Program;

using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Analysis.Pressure;
using TelnoRen.Model.Export.RawData.DataTypes;

using UnitsNet;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class VerticalForceByPressureTsv
{
    public static async Task Write(
        DirectoryInfo directory,
        TakeAnalysis analysis,
        GeneralSettings generalSettings,
        string fileNamePrefix = "",
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(analysis);
        ArgumentNullException.ThrowIfNull(generalSettings);

        var pressurePadLayout = analysis.DataView.DeviceLayout?.PressurePadLayout;
        var samples = analysis.DataView.PressurePad?.FilteredSamples;

        // The checks run in order, so Count is read only on a non-null list.
        if (pressurePadLayout == null
            || samples == null
            || samples.Count == 0
            || !AnalysisEntryGraphVerticalForceByPressure.CanForceBeCalculated(samples))
        {
            return;
        }

        var data = GetData(pressurePadLayout, samples, generalSettings);

        var file = FileHelper.GetFilePath(directory, fileNamePrefix, "vertical-force-by-pressure.tsv");

        await using var stream = File.CreateText(file);
        await using var csv = TsvWriter.Create(stream);

        await csv.WriteRecordsAsync(data, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a non-generic sequence because each unit branch projects to a different record type;
    /// the projection is lazy, so unit conversion happens while the records are written.
    /// </summary>
    private static System.Collections.IEnumerable GetData(
        IPressurePadLayout pressurePadLayout,
        IReadOnlyList<PressureSample> samples,
        GeneralSettings generalSettings)
    {
        var data = VerticalForceByPressureHelper.GetVerticalForceByPressure(pressurePadLayout, samples);

        // Any unit system other than Imperial or Metric throws here, before the output file is
        // created.
        return generalSettings.Units switch
        {
            UnitSystemType.Imperial => data.Select(force => new VerticalForceByPressureTsvDataPoundForce
            {
                Time = force.Time,
                VerticalForce = force.Data.PoundsForce
            }),
            UnitSystemType.Metric => data.Select(force => new VerticalForceByPressureTsvDataNewton
            {
                Time = force.Time,
                VerticalForce = force.Data.Newtons
            }),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
