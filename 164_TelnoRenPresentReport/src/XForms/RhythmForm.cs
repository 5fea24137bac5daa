/*
 * Renders the Rhythm box as a 185 × 85 mm XForm. It holds a line graph of each swing analysis's
 * rhythm value with a date under each point, four dashed gridlines labelled with fractions of the
 * scale maximum, and the session's rounded average, variation and deviation from ideal. Create
 * gathers the values and dates, Convert maps values to millimetre heights using MaxBound,
 * DrawSwings plots them, and AddHorizontalLine and AddBound draw the scale. If any analysis or its
 * SwingFacts is missing, only an error dialog, the border and the title are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Windows;
using TelnoRen.Model.Interfaces;
using TelnoRen.DALRETIX;
using TelnoRen.Model.Analysis;
using TelnoRen.DALRETIX.Analysis;
using TelnoRen.DALRETIX.Reports;
using TelnoRen.Model.Workspace.Entities;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Present.Report.XForms {
    class RhythmForm : IReportForm {
        private const int RECTANGLE_BORDER = 1;

        private const int NOTES_BORDER_X = 5;
        private const int NOTES_BORDER_Y = 5;

        private const string RHYTHM_STRING = "Rhythm";

        private const int GRAPH_HEIGHT = 45;
        private const int GRAPH_WIDTH = 185;
        /// <summary>
        /// Added to the largest value so the top point sits just below the top of the scale rather
        /// than on it.
        /// </summary>
        private const double GRAPH_MARGIN = 0.3;

        private const int RECT_HEIGHT = 85;
        private const int RECT_WIDTH = 185;

        public int WidthMillimeter {
            get { return RECT_WIDTH; }
        }

        public int HeightMillimeter {
            get { return RECT_HEIGHT; }
        }

        public XForm Create(List<SwingAnalysis> analysis, PdfDocument doc, ISession session, IStudent student, IInstructor instructor, AnalysisModel analysisModel, PersistenceModel persistenceModel) {
            // Counts analyses that are null or lack SwingFacts. Any such entry suppresses both the
            // graph and the statistics.
            int count = 0;
            XForm form = new XForm(doc, XUnit.FromMillimeter(RECT_WIDTH), XUnit.FromMillimeter(RECT_HEIGHT));
            XGraphics formGFX = XGraphics.FromForm(form);
            List<double> rhythms = new List<double>();
            List<string> dates = new List<string>();

            foreach (SwingAnalysis a in analysis) {
                if (a != null && a.SwingFacts != null)
                    rhythms.Add(a.SwingFacts.Rhythm);
                else
                    count++;
            }
            // Dates come from the session's takes, or from the student's takes when no session is
            // given. DrawSwings reads dates at the same index as the values, so fewer dates than
            // values throws ArgumentOutOfRangeException.
            if (count == 0) {
                if (session != null) {
                    foreach (TelnoRen.Model.Interfaces.ITake take in session.Takes) {
                        dates.Add(take.Date.ToString());
                    }
                }
                else {
                    foreach (TelnoRen.Model.Interfaces.ITake take in student.Takes) {
                        dates.Add(take.Date.ToString());
                    }
                }
                if (rhythms.Count != 0) {
                    // Gridlines at 9, 18, 27 and 36 mm carry 4/5 down to 1/5 of the scale maximum,
                    // matching Convert. With values 1.0 and 2.7 the maximum is 3.0, so the 9 mm
                    // line reads 2.4, and 2.4 converts to 45 - 2.4 / (3.0 / 45) = 9 mm.
                    AddHorizontalLine(formGFX, 9);
                    AddBound(formGFX, MaxBound(rhythms) / 5 * 4, 9);
                    AddHorizontalLine(formGFX, 18);
                    AddBound(formGFX, MaxBound(rhythms) / 5 * 3, 18);
                    AddHorizontalLine(formGFX, 27);
                    AddBound(formGFX, MaxBound(rhythms) / 5 * 2, 27);
                    AddHorizontalLine(formGFX, 36);
                    AddBound(formGFX, MaxBound(rhythms) / 5 * 1, 36);
                    List<double> converted = Convert(rhythms);
                    DrawSwings(formGFX, converted, dates);
                }
                // A given session must be the database Session entity, or the cast throws
                // InvalidCastException. Without a session, a new Session is filled with all the
                // student's takes; if there are no takes either, null is passed on.
                TelnoRen.Model.Persistence.DB.Entities.Session reportSession = null;
                if (session != null) {
                    reportSession = (TelnoRen.Model.Persistence.DB.Entities.Session)session;
                }
                else if (student.Takes.Length >= 1) {
                    reportSession = new TelnoRen.Model.Persistence.DB.Entities.Session();
                    foreach (TelnoRen.Model.Interfaces.ITake take in student.Takes) {
                        reportSession.Takes.Add(take);
                    }
                }
                var sessionReport = DALRETIX.Reports.SessionReport.Create(analysisModel, reportSession);
                // Each statistic is rounded to two decimals and falls back to 0 when no session
                // report is returned.
                double average = sessionReport != null ? Math.Round(sessionReport.AverageFacts.Rhythm, 2) : 0;
                double variation = sessionReport != null ? Math.Round(sessionReport.VariationInFacts.Rhythm, 2) : 0;
                double deviation = sessionReport != null ? Math.Round(sessionReport.BestFactsVsIdeal.Rhythm, 2) : 0;
                // Labels at 20 mm and values at 60 mm share rows at 65, 70 and 75 mm, below the
                // graph and its rotated dates.
                formGFX.DrawString("Average:", new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(20), XUnit.FromMillimeter(65));
                formGFX.DrawString("Variation:", new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(20), XUnit.FromMillimeter(70));
                formGFX.DrawString("Deviation from Ideal:", new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(20), XUnit.FromMillimeter(75));
                formGFX.DrawString(average.ToString(), new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(60), XUnit.FromMillimeter(65));
                formGFX.DrawString(variation.ToString(), new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(60), XUnit.FromMillimeter(70));
                formGFX.DrawString(deviation.ToString(), new XFont("Arial", 8), XBrushes.Black, XUnit.FromMillimeter(60), XUnit.FromMillimeter(75));
            }
            else
                MessageDialog.ShowErrorDialog("Swing Analysis", "The rhythm analysis failed.");

            // The border and title are drawn on both paths, after any graph content.
            formGFX.DrawRectangle(XPens.Black, XUnit.FromMillimeter(RECTANGLE_BORDER),
                 XUnit.FromMillimeter(RECTANGLE_BORDER),
                 XUnit.FromMillimeter(RECT_WIDTH) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER),
                 XUnit.FromMillimeter(RECT_HEIGHT) - XUnit.FromMillimeter(2 * RECTANGLE_BORDER));

            formGFX.DrawString(RHYTHM_STRING, new XFont("Arial", 10), XBrushes.Black, XUnit.FromMillimeter(NOTES_BORDER_X), XUnit.FromMillimeter(NOTES_BORDER_Y));

            formGFX.Dispose();
            return form;
        }

        private static void DrawSwings(XGraphics gfx, IList<double> swings, IList<string> dates) {
            List<Point> points = new List<Point>();
            // This is integer division. With 4 values the width is 46 mm, and points sit at 2 *
            // (46 / 3) = 30 mm plus 46 mm per index, giving 30, 76, 122 and 168 mm.
            var width = GRAPH_WIDTH / swings.Count;
            for (int i = 0; i < swings.Count; i++) {
                if (i == 0)
                    points.Add(new Point(2 * (width / 3), swings[i]));
                else
                    points.Add(new Point(2 * (width / 3) + width * i, swings[i]));                
            }

            // Segments join consecutive points first, then a 4-point dot is centred on each point
            // so the dots cover the line ends.
            for (int i = 1; i < points.Count; i++) {
                gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(points[i - 1].X), XUnit.FromMillimeter(points[i - 1].Y),
                                          XUnit.FromMillimeter(points[i].X), XUnit.FromMillimeter(points[i].Y));
            }
            for (int i = 0; i < points.Count; i++) {
                gfx.DrawEllipse(XBrushes.Black, XUnit.FromMillimeter(points[i].X) - 2, XUnit.FromMillimeter(points[i].Y) - 2, 4, 4);
            }

            for (int i = 0; i < points.Count; i++) {
                // Each date is rotated 55 degrees about the point's x at 35 mm. Saving and
                // restoring the graphics state stops one label's rotation from carrying into the
                // next.
                var state = gfx.Save();
                gfx.RotateAtTransform(55, new XPoint(XUnit.FromMillimeter(points[i].X), XUnit.FromMillimeter(35)));
                gfx.DrawString(dates[i], new XFont("Arial", 6), XBrushes.Black, XUnit.FromMillimeter(points[i].X), XUnit.FromMillimeter(40));
                gfx.Restore(state);
            }
        } 

        private static List<double> Convert(IEnumerable<double> swings) {
            List<double> retList = new List<double>();
            // Millimetres of height per unit of value. A value v lands at 45 - v / deltaBound, so
            // 0 sits at the 45 mm bottom and larger values are drawn higher.
            double deltaBound = MaxBound(swings) / GRAPH_HEIGHT;

            foreach (double value in swings) {
                retList.Add(GRAPH_HEIGHT - value / deltaBound);
            }
            return retList;
        }

        private static double MinBound(IEnumerable<int> bounds) {
            int min = Int32.MaxValue;
            foreach (int value in bounds) {
                if (value < min)
                    min = value;
            }
            if (min >= GRAPH_MARGIN)
                return min + GRAPH_MARGIN;
            return min;
        }

        /// <summary>
        /// Returns the largest value plus GRAPH_MARGIN. Create calls it only with a non-empty list,
        /// since an empty one would give negative infinity.
        /// </summary>
        private static double MaxBound(IEnumerable<double> bounds) {
            double max = Double.NegativeInfinity;
            foreach (double value in bounds) {
                if (value > max)
                    max = value;
            }
            return max + GRAPH_MARGIN;
        }

        private static void AddHorizontalLine(XGraphics formGFX, int h) {
            // Draws 57 gray dashes of 2 mm with 1 mm gaps, running from 12 mm to 182 mm across the
            // form.
            for (int i = 4, c = 61; i < c; i++) {
                formGFX.DrawLine(XPens.Gray, XUnit.FromMillimeter(i * 3), XUnit.FromMillimeter(h), XUnit.FromMillimeter(i * 3 + 2), XUnit.FromMillimeter(h));
            }
        }

        private static void AddBound(XGraphics formGFX, double bound, int h) {
            // The label sits 3 mm from the left edge, 1 mm below its gridline.
            formGFX.DrawString(Math.Round(bound, 2).ToString(), new XFont("Arial", 8), XBrushes.Gray, XUnit.FromMillimeter(3), XUnit.FromMillimeter(h + 1));
        }

    }
}
