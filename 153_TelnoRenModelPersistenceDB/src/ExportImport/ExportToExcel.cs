/*
 * Writes a list of club trajectory points to an Excel workbook with EPPlus. Each point gets one
 * row with X, Y, Z and Time columns under a bold header row. Two scatter charts follow: one plots
 * Y against X (face on) and the other plots Y against Z (down the line). The workbook is saved as
 * clubtrajectory.xlsx on the user's desktop. Any failure is only logged as a warning, so callers
 * get no signal that the export did not happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.DB.ExportImport
{
    public static class ExportToExcel
    {
        public static void ExportClubTrajectory(IList<IClubTrajectoryPoint> clubTrajectoryPoints)
        {
            try
            {
                // GetTempFileName creates an empty temp file; appending .xlsx gives a different,
                // unused name, so the package starts as an empty workbook. The real output is
                // written to the desktop path given to SaveAs.
                var newFile = new FileInfo(Path.GetTempFileName() + ".xlsx");

                using (var package = new ExcelPackage(newFile))
                {
                    //add a new worksheet to the empty workbook
                    package.Workbook.Worksheets.Add("Club Trajectory");
                    // The sheet just added is the only one in the workbook, so index 1 picks it in
                    // EPPlus's one-based sheet collection.
                    ExcelWorksheet workSheet = package.Workbook.Worksheets[1];

                    workSheet.Cells["A1"].Value = "X";
                    workSheet.Cells["B1"].Value = "Y";
                    workSheet.Cells["C1"].Value = "Z";
                    workSheet.Cells["D1"].Value = "Time";
                    
                    workSheet.Cells["A1:D1"].Style.Font.Bold = true;
                    workSheet.Cells["A1:D1"].Style.Font.Size = 20;

                    // Point i lands in row i + 2 because row 1 holds the headers; for example, the
                    // first point fills A2:D2 and the tenth fills A11:D11.
                    for (int i = 0; i < clubTrajectoryPoints.Count; i++)
                    {
                        var cellA = new ExcelCellAddress(i + 2, 1);
                        var cellB = new ExcelCellAddress(i + 2, 2);
                        var cellC = new ExcelCellAddress(i + 2, 3);
                        var cellTime = new ExcelCellAddress(i + 2, 4);

                        double xx = clubTrajectoryPoints[i].X;
                        double yy = clubTrajectoryPoints[i].Y;
                        double zz = clubTrajectoryPoints[i].Z;
                        double tt = clubTrajectoryPoints[i].Time;

                        workSheet.Cells[cellA.Address].Value = xx;
                        workSheet.Cells[cellB.Address].Value = yy;
                        workSheet.Cells[cellC.Address].Value = zz;
                        workSheet.Cells[cellTime.Address].Value = tt;
                    }
                    ////create a chart trajectory faceon
                    var xySeriesChart = workSheet.Drawings.AddChart("Face On", eChartType.XYScatterSmoothNoMarkers) as ExcelScatterChart;
                    if (xySeriesChart != null)
                    {
                        xySeriesChart.Title.Text = "Face On";
                        // Axes are fixed to -1..1 horizontally and 0..1 vertically, so values
                        // outside that range fall off the chart.
                        xySeriesChart.XAxis.MaxValue = 1.0;
                        xySeriesChart.YAxis.MaxValue = 1.0;
                        xySeriesChart.XAxis.MinValue = -1.0;
                        xySeriesChart.YAxis.MinValue = 0.0;
                       
                        xySeriesChart.SetSize(300, 250);
                        xySeriesChart.SetPosition(20, 300);
                        // The ranges are fixed to rows 2 through 64, so only the first 63 points
                        // are plotted, and fewer points leave blank cells in the range. The first
                        // address supplies the Y values from column B and the second the X values
                        // from column A.
                        xySeriesChart.Series.Add(ExcelRange.GetAddress(2, 2, 64, 2),
                                                 ExcelRange.GetAddress(2, 1, 64, 1));
                    }

                    ////create a chart trajectory down the line
                    var xySeriesChartDtL = workSheet.Drawings.AddChart("Down The Line", eChartType.XYScatterSmoothNoMarkers) as ExcelScatterChart;
                    if (xySeriesChartDtL != null)
                    {
                        xySeriesChartDtL.Title.Text = "Down The Line";
                        xySeriesChartDtL.XAxis.MaxValue = 1.0;
                        xySeriesChartDtL.YAxis.MaxValue = 1.0;
                        xySeriesChartDtL.XAxis.MinValue = -1.0;
                        xySeriesChartDtL.YAxis.MinValue = 0.0;
                        
                        xySeriesChartDtL.SetSize(300, 250);
                        xySeriesChartDtL.SetPosition(300, 300);
                        // Same Y values from column B, this time plotted against Z from column C.
                        xySeriesChartDtL.Series.Add(ExcelRange.GetAddress(2, 2, 64, 2),
                                                    ExcelRange.GetAddress(2, 3, 64, 3));
                    }

                    //save the changes
                    var fullName = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) +
                                   @"\clubtrajectory.xlsx";
                    package.SaveAs(new FileInfo(fullName));
                }
            }
            catch (Exception ex)
            {
                Log.Model.Warn("Failed to create club trajectory points excel file " + ex);
            }
        }
    }
}
