/*
 * Session mode filter with a nullable SessionModeEnum, analysis and assessment checkboxes and an
 * Active flag; it is disposable.
 */
using System;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.Library.Filters;

public interface ISessionModeFilterVM : IDisposable
{
   bool Active { get; set; } 
    SessionModeEnum? SessionMode { get; set; }

    bool IsAnalysisChecked { get; set; }
    bool IsAssessmentChecked { get; set; }
}
