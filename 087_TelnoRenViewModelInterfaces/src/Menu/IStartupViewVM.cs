/*
 * Exposes the startup screen's analyze and assessment buttons, each as a command paired with an
 * event that signals a flow request; the interface is disposable.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Menu;
public interface IStartupViewVM : IDisposable  
{
    string AnalyzeButtonText { get; }
    event Action AnalyzeFlowRequested;
    ICommand ShowAnalyzeViewCommand { get; }
        
    event Action AssessmentTestFlowRequested;
    ICommand ShowAssessmentTestViewCommand { get; }
    bool ShowAssessmentTest { get; }
}
