/*
 * Supplies a startup view model whose two commands only raise the analyze and assessment flow
 * events. The button texts are null and Dispose releases nothing.
 */
using System;
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Menu;

namespace TelnoRen.ViewModel.Design.Menu
{
    public class StartupViewDesignVM : IStartupViewVM, IDisposable
    {
        #region Public Properties

        public string AnalyzeButtonText => null;

        public string AnalyzeButtonToolTipText => null;

        /// <summary>
        /// Expression-bodied, so each read creates a new command. The null-conditional call still
        /// guards an event that has no handler.
        /// </summary>
        public ICommand ShowAnalyzeViewCommand =>
            ReactiveCommand.Create(() =>
            {
                AnalyzeFlowRequested?.Invoke();
            });

        public ICommand ShowAssessmentTestViewCommand =>
            ReactiveCommand.Create(() =>
            {
                AssessmentTestFlowRequested?.Invoke();
            });

        public bool ShowAssessmentTest { get; set; }
        #endregion Public Properties

        #region Public Events
        /// <summary>
        /// Initialised with empty handlers, so both events start non-null.
        /// </summary>
        public event Action AnalyzeFlowRequested = () => { };
        public event Action AssessmentTestFlowRequested = () => { }; 

        public void Dispose()
        {            
        }
        #endregion
    }
}
