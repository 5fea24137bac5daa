/*
 * Builds the tempo section of a PDF report as a PdfSharp XForm that measures 185 by 85
 * millimetres. Create collects the Tempo value of each swing analysis and builds date labels from
 * the session's takes, or the student's takes when there is no session. It then draws four dashed
 * reference lines with value labels and a line chart of the swings. It adds average, variation and
 * deviation figures taken from a SessionReport. The static helpers share one scale: MaxBound's
 * result (the largest tempo plus GRAPH_MARGIN) sets both the reference-line labels and the
 * vertical mapping in Convert.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Reports;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Present.MyDialogs;

namespace TelnoRen.Present.Report.XForms
{
    internal class TempoForm : IReportForm
    {
        #region Private Constants

        /// <summary>
        /// Insets, in millimetres, for the outer border and the title text.
        /// </summary>
        private const int    RECTANGLE_BORDER = 1;
        private const int    NOTES_BORDER_X   = 5;
        private const int    NOTES_BORDER_Y   = 5;
        private const string RHYTHM_STRING    = "Tempo";
        private const int    GRAPH_HEIGHT     = 45;
        private const int    GRAPH_WIDTH      = 185;
        /// <summary>
        /// Added to the largest tempo so that the highest plotted point sits below the top of the
        /// scale rather than on it.
        /// </summary>
        private const int    GRAPH_MARGIN     = 300;

        #endregion Private Constants

        #region Private Static Properties

        /// <summary>
        /// Outer size of the form in millimetres, reported through WidthMillimeter and
        /// HeightMillimeter.
        /// </summary>
        private const int RECT_HEIGHT = 85;

        private const int RECT_WIDTH = 185;

        #endregion Private Static Properties

        #region IReportForm

        public int WidthMillimeter
        {
            get { return RECT_WIDTH; }
        }

        public int HeightMillimeter
        {
            get { return RECT_HEIGHT; }
        }

        // This generates the form part containing the tempo graph.  The tempo of every analysed swing is plotted
        // against the take dates, with dashed gray reference lines labelled at fractions of the largest value.  The
        // average, the variation and the deviation from ideal are taken from the session report and written in
        // milliseconds.  Finally the rectangular border and the title text "Tempo" are placed in the form.
        public XForm Create
        (
            List<SwingAnalysis>    analysis,         PdfDocument      doc,
            ISession               session,          IStudent         student,
            IInstructor            instructor,       AnalysisModel    analysisModel,
            PersistenceModel       persistenceModel
        )
        {
            // Counts analyses that are null or have null SwingFacts; a single one skips the graph
            // and figures, though the border and title are still drawn.
            int exceptions = 0;

            XForm           form    = new XForm(doc, XUnit.FromMillimeter(RECT_WIDTH), XUnit.FromMillimeter(RECT_HEIGHT));
            XGraphics       formGFX = XGraphics.FromForm(form);
            List<int>       swings  = new List<int>();
            List<string>    dates   = new List<string>();

            foreach (SwingAnalysis analy in analysis)
            {
                if (analy != null && analy.SwingFacts != null)
                {
                    swings.Add(analy.SwingFacts.Tempo);
                }
                else
                {
                    exceptions++;
                }
            }

            if (exceptions == 0)
            {
                if (session != null)                                                                            // For a session report...
                {
                    foreach (ITake take in session.Takes)
                    {
                        dates.Add(take.Date.ToString());
                    }
                }
                else                                                                                            // For a student report...
                {
                    foreach (ITake take in student.Takes)
                    {
                        dates.Add(take.Date.ToString());
                    }
                }

                // If swings had no exceptions, then draw out graphs for the swings and the dates.

                if (swings.Count != 0)
                {
                    // Reference lines at 9, 18, 27 and 36 mm carry 4/5, 3/5, 2/5 and 1/5 of
                    // MaxBound. For tempos 900 and 1200, MaxBound is 1500, giving labels 1200,
                    // 900, 600 and 300.
                    AddHorizontalLine(formGFX, 9);
                    AddBound(formGFX, MaxBound(swings) / 5 * 4, 9);
                    AddHorizontalLine(formGFX, 18);
                    AddBound(formGFX, MaxBound(swings) / 5 * 3, 18);
                    AddHorizontalLine(formGFX, 27);
                    AddBound(formGFX, MaxBound(swings) / 5 * 2, 27);
                    AddHorizontalLine(formGFX, 36);
                    AddBound(formGFX, MaxBound(swings) / 5, 36);
                    // Runs only when swings is non-empty, which DrawSwings needs because it
                    // divides by the count.
                    List<int> swingLine = Convert(swings);
                    DrawSwings(formGFX, swingLine, dates);
                }

                SessionReport report   = null;

                // The session path casts to the concrete Session type. The student path builds a
                // fresh Session holding every take of the student. With no session and no takes,
                // dbSession stays null.
                Session dbSession = null;                                                                // convert ISession into something we can use.

                if (session != null)
                {
                    dbSession = (Session)session;
                }
                else if (student.Takes.Length >= 1)
                {
                    dbSession = new Session();

                    foreach (ITake t in student.Takes)
                    {
                        dbSession.Takes.Add(t);
                    }
                }
          
                report = SessionReport.Create(analysisModel, dbSession);  
                // System.Convert is written out because the class's own static Convert method
                // hides it here. When no report is returned, each figure shows as 0 ms.
                long averageTime   = report != null ? System.Convert.ToInt64(report.AverageFacts.Tempo) : 0;
                long variationTime = report != null ? System.Convert.ToInt64(report.VariationInFacts.Tempo) : 0;
                long idealRatio    = report != null ? System.Convert.ToInt64(report.BestFactsVsIdeal.Tempo) : 0;

                formGFX.DrawString("Average:", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(20), XUnit.FromMillimeter(65));
                formGFX.DrawString("Variation:", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(20), XUnit.FromMillimeter(70));
                formGFX.DrawString("Deviation from Ideal:", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(20), XUnit.FromMillimeter(75));
                formGFX.DrawString(averageTime.ToString() + " ms", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(60), XUnit.FromMillimeter(65));
                formGFX.DrawString(variationTime.ToString() + " ms", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(60), XUnit.FromMillimeter(70));
                formGFX.DrawString(idealRatio.ToString() + " ms", new XFont("Arial", 8), XBrushes.Black,
                                   XUnit.FromMillimeter(60), XUnit.FromMillimeter(75));
            }
            else
            {
                MessageDialog.ShowErrorDialog("Swing Analysis", "The tempo analysis failed.");
            }

            // Add the outline for the graph.            

            formGFX.DrawRectangle
            (
                XPens.Black,
                XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(RECTANGLE_BORDER),
                XUnit.FromMillimeter(RECT_WIDTH) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER),
                XUnit.FromMillimeter(RECT_HEIGHT) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER)
            );

            // Add the tempo label.

            formGFX.DrawString(RHYTHM_STRING, new XFont("Arial", 10), XBrushes.Black,
                               XUnit.FromMillimeter(NOTES_BORDER_X), XUnit.FromMillimeter(NOTES_BORDER_Y));
            
            formGFX.Dispose();

            return form;
        }
        #endregion IReportForm

        #region Private Static Methods


        /// <summary>
        /// Points are in millimetres: x spreads swings evenly across GRAPH_WIDTH and y comes from
        /// Convert. Each date label pairs with the swing at the same index, so dates must have at
        /// least as many entries as swings.
        /// </summary>
        private static void DrawSwings(XGraphics gfx, IList<int> swings, IList<string> dates)
        {
            List<Point> points = new List<Point>();
            // Integer division: 2 swings give 92, so points land at x 60 and 152. One swing gives
            // 185, so the point lands at x 122. More than 185 swings give 0, which stacks every
            // point at x 0.
            int         xOffset = GRAPH_WIDTH /  swings.Count;

            for (int i = 0; i < swings.Count; i++)
            {
                if (i == 0)
                {
                    // Both branches give the same x when i is 0; the first point is inset two
                    // thirds of a step.
                    points.Add(new Point(2 * (xOffset / 3), swings[i]));
                }
                else
                {
                    points.Add(new Point(2 * (xOffset / 3) + xOffset * i, swings[i]));
                }
            }

            for (int i = 1; i < points.Count; i++)
            {
                gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(points[i - 1].X), XUnit.FromMillimeter(points[i - 1].Y),
                             XUnit.FromMillimeter(points[i].X),   XUnit.FromMillimeter(points[i].Y));
            }

            for (int i = 0; i < points.Count; i++)
            {
                // The millimetre position is converted to points before subtracting 2, so each
                // marker is a 4-point dot centred on the data point.
                gfx.DrawEllipse(XBrushes.Black, XUnit.FromMillimeter(points[i].X) - 2,
                                XUnit.FromMillimeter(points[i].Y) - 2, 4, 4);
            }

            for (int i = 0; i < points.Count; i++)
            {
                XGraphicsState state = gfx.Save();
                // Each date is rotated 55 degrees about a pivot at 35 mm under its point. The
                // state is saved and restored so the rotation does not carry over to the next
                // label.
                gfx.RotateAtTransform(55, new XPoint(XUnit.FromMillimeter(points[i].X), XUnit.FromMillimeter(35)));
                gfx.DrawString(dates[i], new XFont("Arial", 6), XBrushes.Black,
                               XUnit.FromMillimeter(points[i].X), XUnit.FromMillimeter(40));
                gfx.Restore(state);
            }
        }

        private static List<int> Convert(IEnumerable<int> swings)
        {
            List<int> transforms = new List<int>();
            // Millimetres per unit of vertical scale, from integer division. With MaxBound 1500,
            // bound is 1500 / 45 = 33, so a tempo of 1200 maps to 45 - 36 = 9 mm. A larger tempo
            // yields a smaller y, which places it higher on the page.
            int bound = MaxBound(swings) / GRAPH_HEIGHT;

            foreach (int swing in swings)
            {
                transforms.Add(GRAPH_HEIGHT - (swing / bound));
            }

            return transforms;
        }

        /// <summary>
        /// Returns the smallest value, plus GRAPH_MARGIN only when that value is at least
        /// GRAPH_MARGIN. An empty sequence returns Int32.MaxValue.
        /// </summary>
        private static int MinBound(IEnumerable<int> bounds)
        {
            int minBound = Int32.MaxValue;

            foreach (int bound in bounds)
            {
                if (bound < minBound)
                {
                    minBound = bound;
                }
            }

            if (minBound >= GRAPH_MARGIN)
            {
                return (minBound + GRAPH_MARGIN);
            }

            return minBound;
        }

        /// <summary>
        /// Returns the largest value plus GRAPH_MARGIN. An empty sequence leaves Int32.MinValue,
        /// and adding the margin wraps in unchecked arithmetic.
        /// </summary>
        private static int MaxBound(IEnumerable<int> bounds)
        {
            int maxBound = Int32.MinValue;

            foreach (int bound in bounds)
            {
                if (bound > maxBound)
                {
                    maxBound = bound;
                }
            }

            return (maxBound + GRAPH_MARGIN);
        }

        private static void AddHorizontalLine(XGraphics formGFX, int h)
        {
            // GRAPH_MARGIN / 1000 is 0 in integer arithmetic, so k is 61. Dashes are 2 mm long
            // with 1 mm gaps, from x 12 to x 182 mm.
            for (int i = 4, k = 61 - (GRAPH_MARGIN / 1000); i < k; i++)
            {
                formGFX.DrawLine(XPens.Gray,
                                 XUnit.FromMillimeter(i * 3), XUnit.FromMillimeter(h),
                                 XUnit.FromMillimeter(i * 3 + 2), XUnit.FromMillimeter(h));
            }
        }

        private static void AddBound(XGraphics formGFX, int bound, int h)
        {
            // The value is printed in gray at the left edge, 1 mm below the reference line at
            // height h.
            formGFX.DrawString(bound.ToString(), new XFont("Arial", 8), XBrushes.Gray,
                               XUnit.FromMillimeter(3), XUnit.FromMillimeter(h + 1));
        }
        #endregion Private Static Methods
    }
}
