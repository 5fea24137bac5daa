/*
 * Declares how sessions start: a swing pre-start step, and analysis or assessment for a student or
 * group, where assessment also needs a test set.
 */
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Interfaces.Menu;

public interface IStartSessionVM
{
    void PreStartSwingSession();
    
    void StartAnalysisSession(IStudentOrGroupVM userOrGroup);
    void StartAssessmentSession(IStudentOrGroupVM userOrGroup, ITestSetVM testSet);
}
