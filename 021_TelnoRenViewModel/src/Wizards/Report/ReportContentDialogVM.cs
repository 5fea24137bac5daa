/*
 * Declares two enums for the report wizard, one for the output medium and one for the content to
 * report on, and gives every member a StringValue label.
 */
using System;
using Microsoft.Win32;
using TelnoRen.Analysis.Data;
using TelnoRen.Common.Interfaces;
using TelnoRen.Logic.Interfaces;
using TelnoRen.Logic.Interfaces.Reports;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.Report;
using TelnoRen.Model.State;
using TelnoRen.Model.State.Capture;
using TelnoRen.Video.Interfaces;
using TelnoRen.ViewModel.Analysis.PublishedPages.Chart;
using Enum = System.Enum;

namespace TelnoRen.ViewModel.Wizards.Report
{
    /// <summary>
    /// The StringValue text, not the member name, is each member's readable label; for example,
    /// CDDVD carries "CD or DVD".
    /// </summary>
    public enum ReportType
    {
        [StringValue("CD or DVD")] CDDVD,
        [StringValue("Disk or USB")] DISKUSB,
        [StringValue("PDF")] PDF,
    }

    public enum ReportContent
    {
        [StringValue("Session")] Session,
        [StringValue("Student")] Student,
        [StringValue("Swings")] Swings,
    }
}
