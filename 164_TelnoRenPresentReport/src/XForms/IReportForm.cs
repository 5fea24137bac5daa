/*
 * Contract for report sections: each states a fixed size in millimetres and draws itself into an
 * XForm that belongs to the given PdfDocument.
 */
using System.Collections.Generic;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.DALRETIX.Analysis;

using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;


namespace TelnoRen.Present.Report.XForms {
    public interface IReportForm {
        int WidthMillimeter { get; }
        int HeightMillimeter { get; }

        /// <summary>
        /// Implementations may ignore arguments they don't need; the footer uses only doc.
        /// </summary>
        XForm Create(List<SwingAnalysis> analysis, PdfDocument doc, ISession session, IStudent student, IInstructor instructor, AnalysisModel analysisModel, PersistenceModel persistenceModel);
    }
}
