/*
 * Builds an Excel workbook from an embedded template, with one summary row per take on one sheet.
 * A second sheet holds each take's weight-distribution samples as two rows that feed a line chart.
 * CreateReport first fills the data sheet, which registers named ranges for each take. It then
 * formats the summary rows, writes their values, and places up to three images and one chart in
 * each row. A chart is added only where the take's named ranges exist, and the result replaces any
 * existing output file.
 */
using System.Globalization;
using System.Reflection;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;

namespace TelnoRen.Model.Report;

public static class TakeReportGenerator
{
    /// <summary>
    /// Runs the synchronous build on the thread pool. CreateReport never reads the token, so it
    /// only prevents the work if it is cancelled before the task starts.
    /// </summary>
    public static Task CreateReportAsync(List<TakeReportData> collectedData, FileInfo outputFile,
                                         CancellationToken cancelToken = default)
    {
        return Task.Run(() => CreateReport(collectedData, outputFile), cancelToken);
    }

    /// <summary>
    /// The anchor runs from zero-based (row-1, column-1) to (row, column), so the chart fills
    /// exactly the 1-based cell it is given. For example, row 3 and column 25 covers cell Y3.
    /// </summary>
    private static void AddChart(ExcelWorksheet ws, string name, int rowIndex, int columnIndex,
                                 ExcelRangeBase yRange, ExcelRangeBase xRange, double minValue, double maxValue)
    {
        ExcelChart? chart = ws.Drawings.AddChart(name, eChartType.Line);
        chart.Style = eChartStyle.Style7;

        chart.UseSecondaryAxis = false;

        // The X axis is hidden and the Y axis is pinned to the given bounds, so every row's chart
        // shares one scale. The caller passes 0 to 100.
        chart.XAxis.Deleted = true;
        chart.YAxis.MaxValue = maxValue;
        chart.YAxis.MinValue = minValue;

        chart.From.Column = columnIndex - 1;
        chart.From.Row    = rowIndex - 1;
        chart.To.Column   = columnIndex;
        chart.To.Row      = rowIndex;

        chart.Legend.Remove();

        chart.Series.Add(yRange, xRange);
    }

    /// <summary>
    /// Null or empty data adds nothing and leaves the cell blank.
    /// </summary>
    private static void AddImage(ExcelWorksheet ws, string name, int rowIndex, int columnIndex, byte[]? imageData, double scale = 1.0)
    {
        if (imageData == null || imageData.Length == 0)
        {
            return;
        }

        // AddPicture is given a FileInfo here, so the bytes go through a temp file. The finally
        // block removes that file even if AddPicture throws.
        string tmpFileName = Path.GetTempFileName();

        try
        {
            File.WriteAllBytes(tmpFileName, imageData);

            FileInfo            fi  = new FileInfo(tmpFileName);
            ExcelPicture        pic = ws.Drawings.AddPicture(name, fi);

            pic.SetPosition(rowIndex - 1, 0, columnIndex - 1, 0);

            // Pictures are square, with each side equal to the row height in pixels times the
            // scale. For example, a 60-pixel row with scale 0.5 gives a 30×30 picture.
            double cellSize = ExcelHelper.RowHeight2Pixel(ws.Row(rowIndex).Height) * scale;

            pic.SetSize((int) cellSize, (int) cellSize);
        }
        finally
        {
            if (File.Exists(tmpFileName))
            {
                File.Delete(tmpFileName);
            }
        }
    }

    private static void CreateReport(List<TakeReportData> collectDataTasks, FileInfo outputFile)
    {
        if (File.Exists(outputFile.FullName))
        {
            outputFile.Delete();
        }

        Assembly assembly = Assembly.GetExecutingAssembly();

        using Stream? stream  = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.Report.Resources.report-template.xlsx");
        using ExcelPackage?  excelPackage = new ExcelPackage(stream);

        ExcelWorksheet jetlessSheet = excelPackage.Workbook.Worksheets[1];
        ExcelWorksheet dataSheet    = excelPackage.Workbook.Worksheets[2];

        // The data sheet is filled first so that its named ranges exist before the chart loop
        // below looks them up.
        for (int index = 0; index < collectDataTasks.Count; index++)
        {
            PopulateDataRow(collectDataTasks[index], index, dataSheet);
        }

        // Row 3 of the template is the prototype, and each take's row copies its height and style.
        // The take at index i goes to row i+3, so the third take lands in row 5. This pass
        // finishes before any image is placed, because AddImage sizes pictures from the row
        // height.
        int rowOffset = 3;
        ExcelRow proto = jetlessSheet.Row(rowOffset);

        for (int dataSetIndex = 0; dataSetIndex < collectDataTasks.Count; dataSetIndex++)
        {
            int rowIndex = dataSetIndex + rowOffset;

            jetlessSheet.Row(rowIndex).Height  = proto.Height;
            jetlessSheet.Row(rowIndex).StyleID = proto.StyleID;
        }

        for (int dataSetIndex = 0; dataSetIndex < collectDataTasks.Count; dataSetIndex++)
        {
            int              rowIndex = dataSetIndex + rowOffset;
            ExcelRow         row      = jetlessSheet.Row(rowIndex);
            TakeReportData   data     = collectDataTasks[dataSetIndex];

            PopulateSummaryRow(data, rowIndex, jetlessSheet);

            // Images go in columns 22 to 24 and the chart in column 25, to the right of summary
            // columns 1 to 21.
            AddImage(jetlessSheet, $"cogbox{dataSetIndex}", rowIndex, 22, data.PressureAndStanceDataBoxImage,
                     0.5);

            AddImage(jetlessSheet, $"rotbox{dataSetIndex}", rowIndex, 23, data.TorqueDataBoxImage, 0.295);

            AddImage(jetlessSheet, $"lmbox{dataSetIndex}", rowIndex, 24, data.LmImage, 0.295);

            // If a swing had no weight values, PopulateDataRow added no names for it, so no chart
            // is added for it.
            if (!dataSheet.Names.ContainsKey($"cogdata-times{dataSetIndex}"))
            {
                continue;
            }

            ExcelNamedRange rangeX = dataSheet.Names[$"cogdata-times{dataSetIndex}"];
            ExcelNamedRange rangeY = dataSheet.Names[$"cogdata-values{dataSetIndex}"];

            AddChart(jetlessSheet, $"cogdatachart{dataSetIndex}", rowIndex, 25, rangeY, rangeX, 0, 100);
        }

        excelPackage.SaveAs(outputFile);
    }

    /// <summary>
    /// Takes without samples are skipped and get no named ranges. Every other take uses rows j =
    /// index*2+1 and j+1, so take 0 uses rows 1–2 and take 2 uses rows 5–6. Row j holds the name,
    /// the 1-based index and the sample times in milliseconds from column 4 on. Row j+1 holds the
    /// weight value under each time.
    /// </summary>
    private static void PopulateDataRow(TakeReportData data, int index, ExcelWorksheet ws)
    {
        if (data.WeightDistributionValues == null || !data.WeightDistributionValues.Any())
        {
            return;
        }

        int   j      = index * 2 + 1;

        ws.Cells[new ExcelCellAddress(j, 1).Address].Value = data.Name;
        ws.Cells[new ExcelCellAddress(j, 2).Address].Value = data.Index + 1;

        int start = 4, end = start + data.WeightDistributionValues.Count();

        ExcelRange range_time = ws.Cells[j,     start, j,     end];
        ExcelRange range_val  = ws.Cells[j + 1, start, j + 1, end];

        // CreateReport uses these names, keyed by the take's position in the list, to find each
        // chart's X and Y data.
        ws.Names.Add($"cogdata-times{index}",  range_time);
        ws.Names.Add($"cogdata-values{index}", range_val);

        int col = start;

        foreach (Tuple<TimeSpan, double?> tuple in data.WeightDistributionValues)
        {
            ws.Cells[new ExcelCellAddress(j, col).Address].Value     = tuple.Item1.TotalMilliseconds;
            ws.Cells[new ExcelCellAddress(j + 1, col).Address].Value = tuple.Item2;
            col++;
        }
    }

    /// <summary>
    /// Fills columns 1–5, 8, 10 and 12–21 of the row; the other columns keep whatever the template
    /// holds.
    /// </summary>
    private static void PopulateSummaryRow(TakeReportData data, int rowIndex, ExcelWorksheet ws)
    {
        ws.Cells[new ExcelCellAddress(rowIndex, 1).Address].Value = data.Name;
        ws.Cells[new ExcelCellAddress(rowIndex, 2).Address].Value = data.Index + 1;

        ws.Cells[new ExcelCellAddress(rowIndex, 3).Address].Value = data.Date.ToString(CultureInfo.InvariantCulture);
        ws.Cells[new ExcelCellAddress(rowIndex, 3).Address].Style.Numberformat.Format =
            DateTimeFormatInfo.InvariantInfo.ShortDatePattern;

        ws.Cells[new ExcelCellAddress(rowIndex, 4).Address].Value = data.Club;

        // The start phase is measured from itself, so its time is always 0 ms.
        ws.Cells[new ExcelCellAddress(rowIndex, 5).Address].Value = 0;

        // Top and impact are written as milliseconds after start. For example, a start at 1.2 s
        // and a top at 2.0 s give 800.
        ws.Cells[new ExcelCellAddress(rowIndex, 8).Address].Value  =  (data.SwingPhaseTimeTop - data.SwingPhaseTimeStart).TotalMilliseconds;
        ws.Cells[new ExcelCellAddress(rowIndex, 10).Address].Value = (data.SwingPhaseTimeImpact - data.SwingPhaseTimeStart).TotalMilliseconds;

        // These metrics are stored as text, rounded to fixed decimals and formatted with the
        // current culture.
        ws.Cells[new ExcelCellAddress(rowIndex, 12).Address].Value = $"{data.FaceAngle:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 13).Address].Value = $"{data.SwingPlaneH:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 14).Address].Value = $"{data.SwingPlaneV:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 15).Address].Value = $"{data.FaceAngleDiffSwingPlaneH:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 16).Address].Value = $"{data.LaunchAngleH:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 17).Address].Value = $"{data.Rythm:0.0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 18).Address].Value = $"{data.SwingDuration.TotalMilliseconds:0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 19).Address].Value = $"{data.ForceFactor:0.00}";
        ws.Cells[new ExcelCellAddress(rowIndex, 20).Address].Value = $"{data.MaxForce:0}";
        ws.Cells[new ExcelCellAddress(rowIndex, 21).Address].Value = $"{data.MaxForceTiming.TotalMilliseconds:0}";

        if (data.WeightDistributionValues != null)
        {
            // For each phase, the first sample strictly later than the phase time is picked.
            // Because Value is an object, += joins it as text, so 800 becomes "800\r\n(62)". If no
            // sample is later, the cell keeps its plain number.
            Tuple<TimeSpan, double?>? start = data.WeightDistributionValues
                .FirstOrDefault(a => a.Item1 > data.SwingPhaseTimeStart);

            if (start != null)
            {
                double? value = start.Item2;

                ExcelRange? cell = ws.Cells[new ExcelCellAddress(rowIndex, 5).Address];

                cell.Value += $"\r\n({value:0})";
            }

            Tuple<TimeSpan, double?>? top = data.WeightDistributionValues
                .FirstOrDefault(a => a.Item1 > data.SwingPhaseTimeTop);

            if (top != null)
            {
                double? value = top.Item2;

                ExcelRange? cell = ws.Cells[new ExcelCellAddress(rowIndex, 8).Address];

                cell.Value += $"\r\n({value:0})";
            }

            Tuple<TimeSpan, double?>? impact = data.WeightDistributionValues
                .FirstOrDefault(a => a.Item1 > data.SwingPhaseTimeImpact);

            if (impact != null)
            {
                double? value = impact.Item2;

                ExcelRange? cell = ws.Cells[new ExcelCellAddress(rowIndex, 10).Address];

                cell.Value += $"\r\n({value:0})";
            }
        }
    }
}
