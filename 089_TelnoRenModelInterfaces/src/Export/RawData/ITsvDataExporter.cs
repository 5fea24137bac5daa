/*
 * Exports chosen data types for a set of take IDs as TSV files into a directory; options control
 * the subdirectory, progress, the file name prefix and a single key metrics file.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MotionCatalyst.Settings;
using System.IO;

namespace TelnoRen.Model.Interfaces.Export.RawData;

public interface ITsvDataExporter
{
    Task ExportAsync(DirectoryInfo directory, IEnumerable<int> takeIds, TsvDataTypeEnum typesToExport, bool exportSingleKeyMetricsFile, bool createSubdirectory = true, bool showProgress = true, bool prefixFilesWithRecordingName = false, CancellationToken ct = default);

    void Clear();
}
