/*
 * Builds a PDF report from a Report object and saves it to the file name that object carries.
 * Create stacks one 170 mm wide form per data box on A-size pages, each page framed by a header
 * form and a footer form. CreateHeader, CreateFooter and CreateDataBox each draw into their own
 * XForm and dispose of its graphics before returning it, so Create can place the finished form.
 * The fields the constructor sets are static, so every ReportMaker draws from whichever Report was
 * passed in last. Start opens the saved file, so it expects Create to have run.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;

using TelnoRen.Model.Analysis;
using TelnoRen.DALRETIX.Reports;

namespace TelnoRen.Present.Report
{
    /// <summary>
    /// Lays out and saves the session report as a PDF; data boxes come from the static report, and
    /// the analysis model feeds the per-box statistics.
    /// </summary>
    public class ReportMaker
    {
        /// <summary>
        /// Only CreateDataBox reads this, to build a SessionReport for the current session.
        /// </summary>
        private readonly AnalysisModel _analysisModel;

        /// <summary>
        /// Static, so it is shared by all instances; each new ReportMaker replaces the report that
        /// Create, Start and the drawing helpers use.
        /// </summary>
        static Report report { get; set; }
        static string path {get;set;}
        /// <summary>
        /// Only analysisModel is checked; a null r throws a NullReferenceException when FileName is
        /// read, after _analysisModel is already set.
        /// </summary>
        public ReportMaker(AnalysisModel analysisModel, Report r)
        {
            if (analysisModel == null) { throw new ArgumentNullException("analysisModel"); }
            _analysisModel = analysisModel;

            report = r;
            path = r.FileName;
        }

        /// <summary>
        /// Pages are built top-down in millimetres, and the document is saved only once every box
        /// and footer has been drawn. With an empty DataBoxes list the loop does not run, so the
        /// result is a single page with a header and a page-1 footer.
        /// </summary>
        public void Create()
        {
            //page 1
            PdfDocument doc = new PdfDocument();

            // The first page always exists, even before any data box is known.
            PdfPage page = doc.AddPage();
            // The graphics object is replaced whenever a page is added, so drawing always targets
            // the newest page.
            XGraphics gfx = XGraphics.FromPdfPage(page);

            // Draw Our Backdrop To ReportPage
            gfx.DrawImage(CreateHeader(doc), XUnit.FromMillimeter(20), XUnit.FromMillimeter(10));
            // current is the top of the next box in millimetres, and we is the page number printed
            // in the footer.
            int current = 60;
            int we = 1;
            // Number of data boxes drawn so far.
            int drawn = 0;
            
            // Each box gets a fresh form from CreateDataBox, so the session analysis is rebuilt
            // once per box.
            foreach (var v in report.DataBoxes)
            {
                // Each box is placed at the left margin and at the current vertical offset.
                gfx.DrawImage(CreateDataBox(doc, v), XUnit.FromMillimeter(20), XUnit.FromMillimeter(current));

                // This step must come before the page-full check below, which tests the advanced
                // value.
                current += 63;
                // The drawn count keeps a box total that is a multiple of three from ending on a
                // blank page. For example, with 3 boxes, current reaches 249 but drawn equals 3,
                // so no new page is added.
                drawn++;
                   
                    // Each box takes 63 mm (61 mm form plus a 2 mm gap), starting at 60 mm below
                    // the 40 mm header. Boxes land at 60, 123 and 186; after the third, current
                    // reaches 249 and the page is closed if more boxes remain, so each page holds
                    // three boxes and the last ends at 247 mm, above the footer at 260 mm.
                    if (current >= 249 && drawn < report.DataBoxes.Count()) {
                    // Add Page Number
                        gfx.DrawImage(CreateFooter(doc,we), XUnit.FromMillimeter(20), XUnit.FromMillimeter(260));
                        
                        //Make New Page to Add Data To
                        page = doc.AddPage();
                        // From here on, drawing targets the new page and the old graphics object
                        // is no longer used.
                        gfx = XGraphics.FromPdfPage(page);
                        // The next box starts again at 60 mm, just below the new page's header.
                        current = 60;
                        // The page number is advanced before the new footer is drawn, so the
                        // second page shows 2.
                        we++;
                        // Draw Our Backdrop To ReportPage
                        gfx.DrawImage(CreateHeader(doc), XUnit.FromMillimeter(20), XUnit.FromMillimeter(10));
                        // The new page's footer is drawn straight away with the new number.
                        gfx.DrawImage(CreateFooter(doc, we), XUnit.FromMillimeter(20), XUnit.FromMillimeter(260));

                }
            }


            
            // Add Page Number
            gfx.DrawImage(CreateFooter(doc, we), XUnit.FromMillimeter(20), XUnit.FromMillimeter(260));

            // Only the last page's graphics object is disposed here; earlier ones are replaced
            // when a page is added.
            gfx.Dispose();


            // The document is written to the path held by the static report.
            doc.Save(report.FileName);
        }

        /// <summary>
        /// Opens the file with the shell's default handler for its type; Create must have written
        /// it first if it does not already exist.
        /// </summary>
        public void Start() {
            Process.Start(report.FileName);
        }
        /// <summary>
        /// The header is a 170 x 40 mm form placed at 20 mm, 10 mm on each page.
        /// </summary>
        private XForm CreateHeader(PdfDocument doc) {
            // The header is rebuilt on every call, so each page gets its own header form.
            XForm form = new XForm(doc, XUnit.FromMillimeter(170), XUnit.FromMillimeter(40));
            // Coordinates in this form are relative to its top-left corner, not the page.
            XGraphics gfx = XGraphics.FromForm(form);
           
            // Add Student Picture, Student Full Name, Date
            // Add Instructor Email, Home Page, Phone Number
            gfx.DrawImage(report.SSImage, XUnit.FromMillimeter(0), XUnit.FromMillimeter(0), 100, 50);
            // A rule at 30 mm separates the picture and instructor block from the name and date
            // line drawn at 38 mm.
            gfx.DrawLine(XPens.Black,XUnit.FromMillimeter(0),XUnit.FromMillimeter(30),XUnit.FromMillimeter(170), XUnit.FromMillimeter(30));
            // Student name on the left and session date on the right sit on the same baseline
            // below the rule.
            gfx.DrawString(report.Student.FullName, new XFont("Segoe UI", 16), XBrushes.Black, XUnit.FromMillimeter(0), XUnit.FromMillimeter(38));
            // The date uses the default DateTime string for the current culture.
            gfx.DrawString(report.Session.Date.ToString(), new XFont("Segoe UI", 16), XBrushes.Black, XUnit.FromMillimeter(142), XUnit.FromMillimeter(38));

            // HEADER
            // instructor
            gfx.DrawString("Instructor:", new XFont("Segoe UI", 10,XFontStyle.Bold), XBrushes.Black, XUnit.FromMillimeter(130), XUnit.FromMillimeter(7));
            
            // name
            gfx.DrawString(report.Instructor.FirstName + " " + report.Instructor.LastName, new XFont("Segoe UI", 10), XBrushes.Black, XUnit.FromMillimeter(130), XUnit.FromMillimeter(12));

            // phone
            gfx.DrawString(report.Instructor.PhoneNumber, new XFont("Segoe UI", 10), XBrushes.Black, XUnit.FromMillimeter(130), XUnit.FromMillimeter(17));

            // email
            gfx.DrawString(report.Instructor.Email, new XFont("Segoe UI", 10), XBrushes.Black, XUnit.FromMillimeter(130), XUnit.FromMillimeter(22));

            // home page
            gfx.DrawString(report.Instructor.HomePage, new XFont("Segoe UI", 10), XBrushes.Black, XUnit.FromMillimeter(130), XUnit.FromMillimeter(27));

            // Disposing ends drawing into the form so it can be placed as an image.
            gfx.Dispose();
            return form;
        }

        /// <summary>
        /// Builds the 170 x 20 mm footer drawn at 260 mm; page is the number shown in the corner
        /// badge.
        /// </summary>
        private XForm CreateFooter(PdfDocument doc,int page)
        {
            // The footer form is 20 mm tall, so a footer at 260 mm ends at 280 mm.
            XForm form = new XForm(doc, XUnit.FromMillimeter(170), XUnit.FromMillimeter(20));
            XGraphics gfx = XGraphics.FromForm(form);

            // FOOTER
            gfx.DrawImage(report.SCLogo, XUnit.FromMillimeter(0), XUnit.FromMillimeter(5));
            gfx.DrawString(report.Copyright, new XFont("Segoe UI", 8), XBrushes.Black, XUnit.FromMillimeter(60), XUnit.FromMillimeter(10));

            //Make Page Number Image
            gfx.DrawImage(CreatePageNumber(doc,page), XUnit.FromMillimeter(161), XUnit.FromMillimeter(0));
            
            // Graphics is disposed before the form is returned, as in the other builders.
            gfx.Dispose();
            return form;
        }

        /// <summary>
        /// Each box is a 61 mm tall form: a statistics panel on the left, 98 mm wide, and a notes
        /// panel outline on the right, 68 mm wide, from 101 mm.
        /// </summary>
        private XForm CreateDataBox(PdfDocument doc ,ReportData.DataBoxes box)
        {
            // The 61 mm height, plus a 2 mm gap, gives the 63 mm step used in Create.
            XForm form = new XForm(doc, XUnit.FromMillimeter(170), XUnit.FromMillimeter(61));
            // Every case below draws into this one form.
            XGraphics gfx = XGraphics.FromForm(form);

            // The notes panel outline is drawn before the switch, so every box kind, including
            // unlisted ones, gets it.
            gfx.DrawRoundedRectangle(XPens.Black,XUnit.FromMillimeter(101),XUnit.FromMillimeter(1),XUnit.FromMillimeter(68),XUnit.FromMillimeter(59),10,10);

            // The analysis stays null when the session has no takes, and every case below then
            // shows zeros.
            SessionReport analysis = null;
            // SessionReport.Create is called only when at least one take exists.
            if (report.Session.Takes.Count >= 1)
            {
                // This is rebuilt for each data box because it is created inside CreateDataBox.
                analysis = SessionReport.Create(_analysisModel, report.Session);
            }

            // title is used for panel headings, font for labels and values, and pfont for the
            // smaller percentage figures in the weight box.
            XFont title = new XFont("Segoe UI",12,XFontStyle.Bold);
            XFont font = new XFont("Segoe UI", 12, XFontStyle.Regular);
            XFont pfont = new XFont("Segoe UI", 10, XFontStyle.Regular);
            // Each case draws its own panel frame and heading; the notes heading after the switch
            // is shared by all cases.
            switch (box)
            {
                // The rhythm values are doubles, shown rounded to three decimals.
                case ReportData.DataBoxes.Rhythm:
                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    //Draw DataBox Labels
                    gfx.DrawString("Average:", font, XBrushes.Black, XUnit.FromMillimeter(10),XUnit.FromMillimeter(20));
                    gfx.DrawString("Variation:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(30));
                    gfx.DrawString("Deviation from Ideal:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(40));

                    // The average is cast to double so it can be rounded and compared with the
                    // ideal value.
                    double av =((analysis == null) ? 0 : 
                        (double)analysis.AverageFacts.Rhythm);
               
                    double va = ((analysis == null) ? 0 :
                        analysis.VariationInFacts.Rhythm);
                  
                    // id is the best-versus-ideal figure; the displayed deviation is its absolute
                    // distance from the average.
                    double id =((analysis == null) ? 0 :
                        (double)analysis.BestFactsVsIdeal.Rhythm);
               

                   

                    gfx.DrawString("Rhythm" , title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));

                    gfx.DrawString(Math.Round((double)av,3).ToString(), font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(20));

                    gfx.DrawString(Math.Round((double)va,3).ToString(), font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(30));

                    // For example, id 1.25 and av 1.1 show 0.15; with no analysis, both are 0 and
                    // the result shows 0.
                    gfx.DrawString(Math.Round( Math.Abs(id - av),3).ToString(), font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(40));

                    break;
                // The spin-kick values are TimeSpans, printed with the default TimeSpan format
                // followed by the " ms" suffix.
                case ReportData.DataBoxes.SpinKick:

                    TimeSpan av1 = ((analysis == null) ? TimeSpan.Zero : analysis.AverageFacts.SpinKickDelay);
                    TimeSpan va1 = ((analysis == null) ? TimeSpan.Zero : analysis.VariationInFacts.SpinKickDelay);
                    TimeSpan id1 = ((analysis == null) ? TimeSpan.Zero : analysis.BestFactsVsIdeal.SpinKickDelay);

                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    //Draw DataBox Labels
                    gfx.DrawString("Average:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(20));
                    gfx.DrawString("Variation:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(30));
                    gfx.DrawString("Deviation from Ideal:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(40));

                    gfx.DrawString("Spin-Kick Timing", title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));

                    gfx.DrawString(av1 + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(20));

                    gfx.DrawString(va1 + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(30));

                    // Rebuilding the difference from its absolute seconds makes a negative gap
                    // print as positive; for example, -0.02 s becomes 00:00:00.0200000.
                    gfx.DrawString(TimeSpan.FromSeconds(Math.Abs((id1 - av1).TotalSeconds)) + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(40));

                    break;

                // The tempo values are converted to long first, so the average, the variation and
                // the deviation all print as whole numbers.
                case ReportData.DataBoxes.Tempo:

                    long av2 = ((analysis == null) ? 0 : Convert.ToInt64(analysis.AverageFacts.Tempo));
                    long va2 = ((analysis == null) ? 0 : Convert.ToInt64(analysis.VariationInFacts.Tempo));
                    long id2 = ((analysis == null) ? 0 : Convert.ToInt64(analysis.BestFactsVsIdeal.Tempo));

                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    //Draw DataBox Labels
                    gfx.DrawString("Average:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(20));
                    gfx.DrawString("Variation:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(30));
                    gfx.DrawString("Deviation from Ideal:", font, XBrushes.Black, XUnit.FromMillimeter(10), XUnit.FromMillimeter(40));

                    gfx.DrawString("Tempo", title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));
                    

                    

                    gfx.DrawString(av2 + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(20));

                    gfx.DrawString(va2 + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(30));

                    // Deviation is the absolute difference of the converted values; for example,
                    // id 310 and av 295 show 15 ms.
                    gfx.DrawString(Math.Abs(id2 - av2) + " ms", font, XBrushes.Black, XUnit.FromMillimeter(70), XUnit.FromMillimeter(40));

                    break;

                // The weight box mixes millimetre positions for its frame with raw point positions
                // for the chart below.
                case ReportData.DataBoxes.WeightShift:
                    // WeightShift Graphic Box

                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    // The chart has three columns 85 points apart, at 20, 105 and 190 points, one
                    // for each swing phase.
                    gfx.DrawString("Average Weight Distribution", title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));
                

                    // Draw 'Guide'
                    gfx.DrawLine(new XPen(XColors.Black), 20, 152, 90, 152);
                    gfx.DrawLine(new XPen(XColors.Black), 105, 152, 175, 152);
                    gfx.DrawLine(new XPen(XColors.Black), 190, 152, 260, 152);

                    // Guide Labels
                    gfx.DrawString("Take Away", font, XBrushes.Black, 25, 34);
                    // Each label sits roughly over its own guide line, 85 points apart.
                    gfx.DrawString("Top Of Back Swing", font, XBrushes.Black, 120, 34);
                    gfx.DrawString("Impact", font, XBrushes.Black, 210, 34);

                    // Data
                    double takeawayLeft = ((analysis == null) ? 0 : analysis.AverageFacts.WeightTakeAway.LeftFoot);
                    // Each phase has a left-foot and a right-foot figure, shown as percentages.
                    double takeawayRigh = ((analysis == null) ? 0 : analysis.AverageFacts.WeightTakeAway.RightFoot);

                    double swingLeft = ((analysis == null) ? 0 : analysis.AverageFacts.WeightTopOfBackSwing.LeftFoot);
                    double swingRight = ((analysis == null) ? 0 : analysis.AverageFacts.WeightTopOfBackSwing.RightFoot);

                    double impactLeft = ((analysis == null) ? 0 : analysis.AverageFacts.WeightImpact.LeftFoot);
                    double impactRight = ((analysis == null) ? 0 : analysis.AverageFacts.WeightImpact.RightFoot);
                    
                    
                    // L, R LABELS
                    gfx.DrawString("L", font, XBrushes.Black, 35, 164);
                    // L and R sit 31 points apart, matching the offset between each column's two
                    // bars.
                    gfx.DrawString("R", font, XBrushes.Black, 66, 164);
                    gfx.DrawString("L", font, XBrushes.Black, 120, 164);
                    gfx.DrawString("R", font, XBrushes.Black, 151, 164);
                    gfx.DrawString("L", font, XBrushes.Black, 205, 164);
                    gfx.DrawString("R", font, XBrushes.Black, 236, 164);

                    // Numerical Digits
                    gfx.DrawString(takeawayLeft + "%",  pfont, XBrushes.Black, 30, 47);
                    // The values are printed with default double formatting, so no rounding is
                    // applied.
                    gfx.DrawString(takeawayRigh + "%" , pfont, XBrushes.Black, 61, 47);
                    gfx.DrawString(swingLeft + "%", pfont, XBrushes.Black, 115, 47);
                    gfx.DrawString(swingRight + "%", pfont, XBrushes.Black, 146, 47);
                    gfx.DrawString(impactLeft + "%", pfont, XBrushes.Black, 200, 47);
                    gfx.DrawString(impactRight + "%", pfont, XBrushes.Black, 231, 47);

                    // Graphic
                    for (int i = 0; i < takeawayLeft ; i += 10) {
                        // One bar is stacked per started 10 units, rising 10 points each time from
                        // a base of 140. For example, 45 gives i = 0, 10, 20, 30, 40, so 5 bars at
                        // y 140, 130, 120, 110 and 100; a value of 0 draws none.
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 26, 140 - i, 27, 9,5,5);
                    }

                    // The same stacking applies to the right foot, 31 points to the right.
                    for (int i = 0; i < takeawayRigh; i += 10) {
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 57, 140 - i, 27, 9,5,5);
                    }

                    // The top-of-backswing bars use the middle column, 85 points right of
                    // take-away.
                    for (int i = 0; i < swingLeft; i += 10)
                    {
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 111, 140 - i, 27, 9, 5, 5);
                    }

                    for (int i = 0; i < swingRight; i += 10)
                    {
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 142, 140 - i, 27, 9, 5, 5);
                    }

                    // The impact bars use the third column.
                    for (int i = 0; i < impactLeft; i += 10)
                    {
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 196, 140 - i, 27, 9, 5, 5);
                    }

                    for (int i = 0; i < impactRight; i += 10)
                    {
                        gfx.DrawRoundedRectangle(XBrushes.Orange, 227, 140 - i, 27, 9, 5, 5);
                    }

                    break;
                // This case draws only the frame and heading; no pictures are placed.
                case ReportData.DataBoxes.PictureBox:
                    // Pictures Box

                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    // Title
                    gfx.DrawString("Pictures", title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));
                    

                    
                    // Falls through to the shared notes heading after the switch.
                    break;

                // Three empty rounded boxes follow, in point units, aligned with the weight-box
                // columns at 20, 105 and 190.
                case ReportData.DataBoxes.TrackMan:
                    // Track Man Box
                    // Draw Background Data Box
                    gfx.DrawRoundedRectangle(XPens.Black, XUnit.FromMillimeter(1), XUnit.FromMillimeter(1), XUnit.FromMillimeter(98), XUnit.FromMillimeter(59), 10, 10);

                    //Draw Border Line
                    gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(5), XUnit.FromMillimeter(7), XUnit.FromMillimeter(94), XUnit.FromMillimeter(7));

                    // Title
                    gfx.DrawString("TrackMan", title, XBrushes.Black, XUnit.FromMillimeter(7), XUnit.FromMillimeter(6));

                    // Each box is 75 x 45 points, leaving a 10 point gap to the next column.
                    gfx.DrawRoundedRectangle(XPens.Black, 20, 30, 75, 45, 10, 10);
                    gfx.DrawRoundedRectangle(XPens.Black, 105, 30, 75, 45, 10, 10);
                    gfx.DrawRoundedRectangle(XPens.Black,190,30,75,45,10,10);
                    break;
                // Unlisted box kinds get only the notes panel, with no left-hand frame.
                default:
                    break;
            }

            // Draw Note Box
            //Draw Border Line
            gfx.DrawLine(XPens.Black, XUnit.FromMillimeter(105), XUnit.FromMillimeter(7), XUnit.FromMillimeter(164), XUnit.FromMillimeter(7));
            // The notes heading and its rule are drawn for every box kind.
            gfx.DrawString("Notes", new XFont("Segoe UI", 12, XFontStyle.Bold), XBrushes.Black, XUnit.FromMillimeter(107), XUnit.FromMillimeter(6));


            // The form is finished here and placed by Create.
            gfx.Dispose();
            return form;
        }

        /// <summary>
        /// Builds the page-number badge placed at 161 mm inside the footer; it is static because it
        /// reads no report data.
        /// </summary>
        private static XForm CreatePageNumber(PdfDocument doc, int num) {
            // The badge form is 10 x 12 mm; the rounded rectangle inside it is 8 x 10 mm, offset 1
            // point.
            XForm form = new XForm(doc, XUnit.FromMillimeter(10), XUnit.FromMillimeter(12));
            XGraphics gfx = XGraphics.FromForm(form);

            // A solid brush in this fixed colour fills the badge behind white text.
            XBrush brush = new XSolidBrush(XColor.FromArgb(255,245,133,31));
            gfx.DrawRoundedRectangle(brush, 1,1, XUnit.FromMillimeter(8), XUnit.FromMillimeter(10), 5, 5);

            // The number is drawn as plain text, so numbers with more digits extend further to the
            // right within the 10 mm form.
            gfx.DrawString(num.ToString(), new XFont("Segoe UI", 20), XBrushes.White, XUnit.FromMillimeter(2), XUnit.FromMillimeter(8));

            // Graphics is disposed so the form can be drawn into the footer.
            gfx.Dispose();
            return form;
        }
    }
}
