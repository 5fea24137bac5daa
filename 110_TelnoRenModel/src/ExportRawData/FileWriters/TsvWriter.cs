/*
 * Builds CsvHelper writers for tab-separated, invariant-culture output and writes DataTables with
 * them. Create pairs GetConfiguration's settings with time-format options that it adds to the new
 * writer's type converter options cache. The other writers in this folder get their CsvWriter from
 * Create.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using MelraLin.MotionCatalyst.DomainModel.Utils;

namespace TelnoRen.Model.ExportRawData.FileWriters;

public static class TsvWriter
{
    #region Methods

    public static CsvWriter Create(TextWriter textWriter)
    {
        var cfg = GetConfiguration(out var typeConverterOptions);
        // The false argument is CsvWriter's leaveOpen flag, so disposing the writer also disposes
        // textWriter.
        var writer = new CsvWriter(textWriter, cfg, false);

        writer.Context.TypeConverterOptionsCache.AddOptions(typeConverterOptions);

        return writer;
    }

    private static CsvConfiguration GetConfiguration(out TypeConverterOptions typeConverterOptions)
    {
        // The custom pattern prints the seconds component, a literal dot and five fractional
        // digits, so 1.5 seconds becomes 1.50000.
        var format = new[] {@"s\.fffff"};

        typeConverterOptions = new TypeConverterOptions() {Formats = format};

        var cfg = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            Delimiter = "\t",
            Encoding = Encoding.UTF8
        };

        return cfg;
    }

    public static async Task Write(DataTable datatable, FileSystemInfo directory, string fileName, CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();

        var filePath = FileHelper.GetFilePath(directory, fileName);

        await using var file = File.CreateText(filePath);
        await using var csv = Create(file);

        // The header line is built from the column names in column order.
        foreach (DataColumn col in datatable.Columns)
        {
            ct.ThrowIfCancellationRequested();

            csv.WriteField(col.ColumnName);
        }

        await csv.NextRecordAsync().ConfigureAwait(false);

        foreach (DataRow dr in datatable.Rows)
        {
            ct.ThrowIfCancellationRequested();

            foreach (DataColumn col in datatable.Columns)
            {
                // Each cell is written as its value's ToString text, so DBNull cells come out as
                // empty fields.
                var field = dr[col].ToString() ?? "";
                csv.WriteField(field);
            }

            await csv.NextRecordAsync().ConfigureAwait(false);
        }
    }

    #endregion Methods
}
