/*
 * Collects what a PDF session report needs: the student, session and instructor, two images, a
 * report file path and a list of data boxes to include. The constructor loads both images through
 * ImagePath, which the footer form also calls, and gets the file path from FileStorage. The data
 * box list starts empty and changes only through the add, remove, clear and add-all methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using TelnoRen.Model;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Model.Persistence.FileStorage;
using TelnoRen.DALRETIX;


using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;


namespace TelnoRen.Present.Report {
    public class Report {

        public IStudent Student { get; set; }
        public IInstructor Instructor { get; set; }
        public ISession Session { get; set; }
        public XImage SSImage { get; private set; }
        public XImage SCLogo { get; private set; }
        public string Copyright { get; private set; }
        public string FileName { get; set; }
        public List<ReportData.DataBoxes> DataBoxes { get; private set; }

        
        public Report(IStudent stud, IInstructor instr, ISession sess) {
            Student = stud;
            Instructor inst = new Instructor();
            inst.FirstName = "Jane";
            inst.LastName = "Sample";
            inst.Username = "jsample";
            inst.PhoneNumber = "55501234";
            inst.Email = "jane@mail.example";
            inst.HomePage = "www.jane-sample.example";
            Instructor = inst;
            Session = sess;
            // Both images load from the application folder when present there, otherwise from
            // paths relative to the working directory.
            SSImage = XImage.FromFile(ImagePath("sessionsummary.bmp"));
            SCLogo = XImage.FromFile(ImagePath("sessionLogo.bmp"));
            Copyright = "Copyright 2008: Example Company AS www.example-company.example";
            // With no session, a newly constructed Session is passed, so the storage call always
            // receives a session object.
            if (sess != null) {
                FileName = FileStorage.GetAndCreateReportFile(sess, stud);
            } else {
                FileName = FileStorage.GetAndCreateReportFile(new Session(), stud);
            }
            DataBoxes = new List<ReportData.DataBoxes>();
        }

        /// <summary>
        /// Returns the full path under the application base directory when the file exists there;
        /// otherwise it returns a path three folders up from the working directory, e.g.
        /// "sessionLogo.bmp" becomes "..\\..\\..\\sessionLogo.bmp". That fallback is not checked
        /// for existence before XImage.FromFile opens it.
        /// </summary>
        internal static string ImagePath(string name) {
            string local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            return File.Exists(local) ? local : "..\\..\\..\\" + name;
        }


        /// <summary>
        /// The Contains check keeps each box in the list at most once when boxes are added here.
        /// </summary>
        public void AddDataBox(ReportData.DataBoxes box) {
            if (!DataBoxes.Contains(box)) {
                DataBoxes.Add(box);
            }
        }

        /// <summary>
        /// List.Remove drops only the first match, so a box that AddAllDataBoxes put in twice keeps
        /// one copy.
        /// </summary>
        public void RemoveDataBox(ReportData.DataBoxes box) {
            if (DataBoxes.Contains(box)) {
                DataBoxes.Remove(box);
            }
        }

        public void ClearDataBoxes() {
            DataBoxes.Clear();
        }

        /// <summary>
        /// Appends all six boxes without the duplicate check that AddDataBox applies, so calling it
        /// on a non-empty list can repeat entries.
        /// </summary>
        public void AddAllDataBoxes() {
            DataBoxes.Add(ReportData.DataBoxes.Header);
            DataBoxes.Add(ReportData.DataBoxes.Footer);
            DataBoxes.Add(ReportData.DataBoxes.Tempo);
            DataBoxes.Add(ReportData.DataBoxes.Rhythm);
            DataBoxes.Add(ReportData.DataBoxes.WeightShift);
            DataBoxes.Add(ReportData.DataBoxes.Notes);
        }
    }
}
