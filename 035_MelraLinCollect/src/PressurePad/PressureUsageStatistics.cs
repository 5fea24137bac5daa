/*
 * Collects session statistics from pressure-pad batches and merges them into a tab-separated file
 * when disposed. OnData divides each cell by the streamer's value factor and adds it into a
 * running sum matrix. It also updates a Summary with sample count, latest rate, total time and
 * unit. Disposal runs Save, which averages the sums and, when the units match, combines them with
 * the stored summary and matrix, weighted by sample count. It writes the result through a
 * temporary file that is moved over the target.
 */
namespace MelraLin.Collect.PressurePad;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MathNet.Numerics.LinearAlgebra.Double;
using global::MotionCatalyst.Logging;

internal sealed class PressureUsageStatistics : IDisposable
{
    /// <summary>
    /// Counts for this instance only; the stored totals are added in at save time.
    /// </summary>
    private readonly Summary              _liveSummary;
    private readonly string               _tsvFilePath;

    /// <summary>
    /// Null until the first non-empty batch, which fixes its size. Save skips writing while it is
    /// null.
    /// </summary>
    private          Matrix?              _liveSumMatrix;
    private readonly RaceFreeDisposable   _raceFreeDisposable;

    /// <summary>
    /// FileMode.Create truncates any leftover temp file, and FileShare.None blocks other access
    /// while the file is written.
    /// </summary>
    internal         Func<string, FileStream> OpenTempFile { get; init; } =
        path => new FileStream(path,
                               FileMode.Create, FileAccess.Write, FileShare.None); // exists for easy mocking in tests

    public PressureUsageStatistics(string tsvFilePath)
    {
        _tsvFilePath  = tsvFilePath ?? throw new ArgumentNullException(nameof(tsvFilePath));
        _liveSummary  = new Summary();
        _raceFreeDisposable = new RaceFreeDisposable(Save);
    }

    public void Dispose()
    {
        _raceFreeDisposable.Dispose();
    }

    /// <summary>
    /// Failures in a batch are logged and not rethrown.
    /// </summary>
    public void OnData(IPressurePadStreamer streamer, IReadOnlyCollection<RawPressureSample> samples)
    {
        if (samples == null
         || samples.Count == 0)
        {
            return;
        }

        try
        {
            RawPressureSample first = samples.First();
            RawPressureSample last  = samples.Last();

            _liveSumMatrix ??= new DenseMatrix(first.Rows, first.Columns);

            // Only the first sample of each batch is compared. A size change discards the sums so
            // far and restarts them from zero.
            if (first.Rows    != _liveSumMatrix.RowCount
             || first.Columns != _liveSumMatrix.ColumnCount)
            {
                Log.Collect.Warn($"Unexpected change in pressure data dimensions from [{_liveSumMatrix.RowCount}x{_liveSumMatrix.ColumnCount}] to [{first.Rows}x{first.Columns}]. Resetting statistics. Normally this will not change during a measurement.");
                _liveSumMatrix = new DenseMatrix(first.Rows, first.Columns);
            }

            var      unit              = streamer.DataUnit;
            double   magicalFactor     = streamer.MagicalDataValueFactor;
            TimeSpan sampleTimeSpan    = last.Time - first.Time;
            // Example: 100 samples whose first and last timestamps are 1 s apart give a rate of
            // 100 per second.
            double   sampleRatePerSecond = samples.Count / sampleTimeSpan.TotalSeconds;
            _liveSummary.UpdateOnSampleBatch(sampleRatePerSecond, samples.Count, sampleTimeSpan, unit);
            _liveSumMatrix = GetNewSumMatrix(samples, magicalFactor, _liveSumMatrix);
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Unexpected error.");
        }
    }

    private static Matrix GetNewSumMatrix(IEnumerable<RawPressureSample> samples, double magicalFactor, Matrix initialLiveSumMatrix)
    {
        ArgumentNullException.ThrowIfNull(samples);
        ArgumentNullException.ThrowIfNull(initialLiveSumMatrix);

        // Works on a clone, so the matrix passed in stays unchanged. Each sample adds its cells
        // divided by the factor, so a raw 200 with factor 2 adds 100.
        Matrix result = (Matrix)initialLiveSumMatrix.Clone();

        foreach (RawPressureSample sample in samples)
        {
            Matrix newValues = DenseMatrix.Create(sample.Rows, sample.Columns, (row, col) => sample.Data[row, col] / magicalFactor);
            result = (Matrix)result.Add(newValues);
        }

        return result;
    }

    private static Matrix GetAverageMatrix(long sampleCount, Matrix liveSumMatrix)
    {
        ArgumentNullException.ThrowIfNull(liveSumMatrix);

        // Example: a sum of 500 over 5 samples averages to 100. A zero count returns the sum
        // unchanged instead of dividing.
        if (sampleCount == 0) return liveSumMatrix;
        return (Matrix)liveSumMatrix.Divide(sampleCount);
    }

    private static DenseMatrix GetAveragePressureMatrix(CsvReader csv)
    {
        ArgumentNullException.ThrowIfNull(csv);

        List<List<double>> elements = new();
        // Each remaining record becomes one row, read field by field until TryGetField fails. The
        // first row sets the column count, and with no rows First() throws, which TryLoad catches.
        while (csv.Read())
        {
            var j = 0;

            List<double> elementList = new();
            elements.Add(elementList);

            while (csv.TryGetField(j++, out double element))
            {
                elementList.Add(element);
            }
        }

        var rows    = elements.Count;
        var columns = elements.First().Count;

        return (DenseMatrix)DenseMatrix.Build.DenseOfRowMajor(rows, columns, elements.SelectMany(l => l).ToArray());
    }

    /// <summary>
    /// The invariant culture keeps '.' as the decimal separator whatever the locale. Tab is the
    /// delimiter, and the Summary property names form the header.
    /// </summary>
    private static readonly CsvConfiguration CsvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
                                                                {
                                                                    Delimiter = "\t",
                                                                    HasHeaderRecord = true
                                                                };

    /// <summary>
    /// Weighted mean: a live average of 10 over 100 samples and a stored 20 over 300 give 10 × 0.25
    /// + 20 × 0.75 = 17.5 per cell.
    /// </summary>
    private static Matrix GetCombinedAverageMatrix(Matrix m1, Summary s1, Matrix m2, Summary s2)
    {
        var sampleCountSum = (double)s1.SampleCount + s2.SampleCount;
        return (Matrix)(m1 * (s1.SampleCount/sampleCountSum) + m2 * (s2.SampleCount/sampleCountSum));
    }

    private static void GetStatisticsCombinedByStoredAndNew(string        tsvFilePath,
                                                            Summary       liveSummary,
                                                            Matrix        liveSumMatrix,
                                                            out Summary   newSummary,
                                                            out Matrix    newAverageMatrix)
    {
        var                   liveAverageMatrix = GetAverageMatrix(liveSummary.SampleCount, liveSumMatrix);
        bool                  hasOldSummary  = TryLoad(tsvFilePath, out Summary oldSummary, out Matrix oldAverageMatrix);

        // With no readable file, or a different unit, the stored data is dropped and the live
        // statistics are written alone.
        if (!hasOldSummary
         || oldSummary.Unit != liveSummary.Unit)
        {
            newSummary        = liveSummary;
            newAverageMatrix = liveAverageMatrix;
            return;
        }

        newAverageMatrix = GetCombinedAverageMatrix(liveAverageMatrix, liveSummary, oldAverageMatrix, oldSummary);
        // Counts and time add up, while the sample rate is the latest batch's.
        newSummary        = new Summary(oldSummary.SampleCount + liveSummary.SampleCount,
                                         liveSummary.SampleRate,
                                         oldSummary.TotalTimeSeconds + liveSummary.TotalTimeSeconds,
                                         liveSummary.Unit);
    }

    private void Save()
    {
        // Errors are logged, not rethrown, so Dispose completes even when writing fails.
        try
        {
            if(_liveSumMatrix is null)
            {
                Log.Collect.Warn("Skipping. No data received yet.");
                return;
            }

            Log.Collect.Debug($"Writing diagnostics to [{_tsvFilePath}].");

            GetStatisticsCombinedByStoredAndNew(_tsvFilePath, _liveSummary, _liveSumMatrix, out Summary newSummary, out Matrix newAverageMatrix);

            new FileInfo(_tsvFilePath).EnsureFolderExistsForFilePath();

            using var tempString = new StringWriter();
            // The sep= line comes first, and TryLoad skips it with its first Read.
            tempString.WriteLine("sep=" + CsvConfiguration.Delimiter);
            // Disposing the CsvWriter flushes its buffer into tempString before ToString reads it.
            using (var tempCsv = new CsvWriter(tempString, CsvConfiguration))
            {
                WriteSummary(tempCsv, newSummary);
                WriteAverageMatrix(tempCsv, newAverageMatrix);
            }

            WriteFileDurably(_tsvFilePath, tempString.ToString(), OpenTempFile);
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, "Unexpected error.");
        }
    }

    /// <summary>
    /// The text is written to a sibling .tmp file, flushed to disk and then moved over the target,
    /// so the target is only replaced by a complete file. On failure the temp file is removed and
    /// the exception goes back to Save.
    /// </summary>
    private static void WriteFileDurably(string path, string text, Func<string, FileStream> openTempFile)
    {
        var tempPath = path + ".tmp";

        try
        {
            using (FileStream stream = openTempFile(tempPath))
            {
                // leaveOpen keeps the stream usable for the disk flush after the writer is
                // disposed.
                using (var writer = new StreamWriter(stream, Encoding.UTF8, leaveOpen: true))
                {
                    writer.Write(text);
                }

                stream.Flush(flushToDisk: true);
            }

            File.Move(tempPath, path, overwrite: true);
        }
        catch
        {
            TryDelete(tempPath);
            throw;
        }
    }

    /// <summary>
    /// Delete errors are swallowed so that WriteFileDurably can still rethrow the original
    /// exception.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e)
        {
            Log.Collect.Warn(e, $"Unable to delete temp file: [{path}]");
        }
    }

    /// <summary>
    /// Public setters and a parameterless constructor let CsvHelper write the header and record and
    /// read them back with GetRecord.
    /// </summary>
    private sealed class Summary
    {
        public Summary() {}

        public Summary(long sampleCount, double sampleRate, double totalTimeSeconds, string unit)
        {
            SampleCount = sampleCount;
            SampleRate = sampleRate;
            TotalTimeSeconds = totalTimeSeconds;
            Unit = unit;
        }

        public long SampleCount { get; set; }

        public double SampleRate { get; set; }

        public double TotalTimeSeconds { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Count and time accumulate across batches, while rate and unit take the latest batch's
        /// values.
        /// </summary>
        public void UpdateOnSampleBatch(double batchSampleRate, int batchSampleCount, TimeSpan batchDuration, string unit)
        {
            SampleRate        = batchSampleRate;
            Unit              = unit;
            SampleCount      += batchSampleCount;
            TotalTimeSeconds += batchDuration.TotalSeconds;
        }
    }

    /// <summary>
    /// Expects a sep= line, a header, one summary record and then the matrix rows. A missing or
    /// unreadable file returns false with an empty summary and a null matrix.
    /// </summary>
    private static bool TryLoad(string tsvFilePath, out Summary storedSummary, out Matrix storedAverageMatrix)
    {
        if (!File.Exists(tsvFilePath))
        {
            storedSummary        = new Summary();
            storedAverageMatrix = null;
            return false;
        }

        try
        {
            using (var tempString = new StringReader(File.ReadAllText(tsvFilePath)))
            {
                using (var csv = new CsvReader(tempString, CsvConfiguration))
                {
                    csv.Read(); // "sep="-line is not part of CSV format per se
                    csv.Read(); // dismiss header line
                    storedSummary        = csv.GetRecord<Summary>()!;
                    storedAverageMatrix = GetAveragePressureMatrix(csv);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Log.Collect.Error(e, $"Could not load usage statistics from file: [{tsvFilePath}]");
            storedSummary        = new Summary();
            storedAverageMatrix = null;
            return false;
        }
    }

    /// <summary>
    /// Writes one record per matrix row, with cells tab-separated and no header.
    /// </summary>
    private static void WriteAverageMatrix(CsvWriter tsv, Matrix m)
    {
        ArgumentNullException.ThrowIfNull(tsv);
        ArgumentNullException.ThrowIfNull(m);

        for (var rowIndex = 0; rowIndex < m.RowCount; rowIndex++)
        {
            for (var columnIndex = 0; columnIndex < m.ColumnCount; columnIndex++)
            {
                tsv.WriteField(m[rowIndex, columnIndex]);
            }

            tsv.NextRecord();
        }
    }

    /// <summary>
    /// Writes the property-name header, then one line of values.
    /// </summary>
    private static void WriteSummary(CsvWriter tsv, Summary summary)
    {
        tsv.WriteHeader<Summary>();
        tsv.NextRecord();
        tsv.WriteRecord(summary);
        tsv.NextRecord();
    }
}
