/*
 * Converts the pressure pad's filtered samples into vertical force over time and writes them to
 * vertical-force-by-pressure.tsv. Write skips the export when there is no device version, no
 * samples, or when the analysis entry reports that force can't be calculated. GetData then maps
 * each sample to a force sample using the pad's cell spacing and orders the results by time. It
 * finally projects them into pound-force or newton rows according to the unit setting.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;

using CsvHelper;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.ExportRawData.DataTypes;
using UnitsNet;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class VerticalForceByPressureTsv
{
    #region Methods

    public static async Task Write(DirectoryInfo directory, TakeAnalysis analysis, GeneralSettings generalSettings, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        ArgumentNullException.ThrowIfNull(directory, nameof(directory));
        ArgumentNullException.ThrowIfNull(analysis, nameof(analysis));
        ArgumentNullException.ThrowIfNull(generalSettings, nameof(generalSettings));

        var version = analysis.DataView.PressurePad?.DeviceVersion;
        var samples = analysis.DataView.PressurePad?.FilteredSamples;

        // These checks run before any file is created, so a missing or unusable pad leaves no file
        // behind.
        if (version == null || samples == null || samples.Count == 0 || !AnalysisEntryGraphVerticalForceByPressure.CanForceBeCalculated(samples)) return;

        var data = GetData(version, samples, generalSettings);

        var filePath = FileHelper.GetFilePath(directory, "vertical-force-by-pressure.tsv");

        await using var file = File.CreateText(filePath);
        await using var csv = TsvWriter.Create(file);

        // There is no explicit header call here, so the header line depends on WriteRecordsAsync
        // writing it from the row type under the default configuration.
        await csv.WriteRecordsAsync(data, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns a non-generic IEnumerable because the two unit branches produce different row types.
    /// </summary>
    private static IEnumerable GetData(PressurePadVersion pressurePadVersion, IReadOnlyList<PressureSample> samples, GeneralSettings generalSettings)
    {
        var senselSize = pressurePadVersion.CellSpacing;

        // OrderBy on Time puts the rows in chronological order whatever order the parallel query
        // processes them in. ToList materializes the force samples once before the unit
        // projection.
        var forceSamples = samples.Select(v => AnalysisEntryGraphVerticalForceByPressure.ToForceSample(v, senselSize)).AsParallel().OrderBy(v => v.Time).ToList();

        switch (generalSettings.Units)
        {
            case UnitSystemType.English:
                return forceSamples.Select(force => new VerticalForceByPressureTsvDataPoundForce
                {
                    Time = force.Time,
                    VerticalForce = force.Data.PoundsForce
                });

            case UnitSystemType.Metric:
                return forceSamples.Select(force => new VerticalForceByPressureTsvDataNewton
                {
                    Time = force.Time,
                    VerticalForce = force.Data.Newtons
                });

            default:
                // The switch runs eagerly inside GetData, so an unknown unit throws before Write
                // opens the file.
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion Methods
}
