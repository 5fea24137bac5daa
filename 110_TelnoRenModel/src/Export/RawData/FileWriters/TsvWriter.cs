/*
 * Builds CsvHelper writers that emit tab-separated UTF-8 text with invariant-culture formatting.
 * It also writes a DataTable through such a writer as a header row of column names, followed by
 * one line per data row.
 */
using System.Data;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.Export.RawData.FileWriters;

public static class TsvWriter
{
    public static CsvWriter Create(TextWriter textWriter)
    {
        var configuration = GetConfiguration(out var typeConverterOptions);

        var csv = new CsvWriter(textWriter, configuration);
        csv.Context.TypeConverterOptionsCache.AddOptions(typeConverterOptions);

        return csv;
    }

    private static CsvConfiguration GetConfiguration(out TypeConverterOptions typeConverterOptions)
    {
        // Custom pattern of whole seconds, a literal dot and five fractional digits, so 1.5
        // seconds formats as 1.50000.
        typeConverterOptions = new TypeConverterOptions
        {
            Formats = ["s\\.fffff"]
        };

        // Invariant culture keeps a dot as the decimal separator whatever the machine locale is.
        return new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture)
        {
            Delimiter = "\t",
            Encoding = System.Text.Encoding.UTF8
        };
    }

    public static async Task Write(
        DataTable datatable,
        FileSystemInfo directory,
        string fileName,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var filePath = FileHelper.GetFilePath(directory, fileName);
        // File.CreateText overwrites any existing file at the same path.
        await using var file = File.CreateText(filePath);
        await Write(datatable, file, ct).ConfigureAwait(false);
    }

    public static async Task Write(DataTable datatable, TextWriter textWriter, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        await using var csv = Create(textWriter);

        foreach (DataColumn c in datatable.Columns)
        {
            ct.ThrowIfCancellationRequested();

            csv.WriteField(c.ColumnName);
        }

        await csv.NextRecordAsync().ConfigureAwait(false);

        foreach (DataRow dataRow in datatable.Rows)
        {
            // Cancellation is checked before each row, so a cancelled write leaves a partial file
            // with the rows written so far.
            ct.ThrowIfCancellationRequested();

            foreach (DataColumn c in datatable.Columns)
            {
                // Cells are written as their ToString text, so database nulls become empty fields.
                var field = dataRow[c].ToString();
                csv.WriteField(field);
            }

            await csv.NextRecordAsync().ConfigureAwait(false);
        }
    }
}
