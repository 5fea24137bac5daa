/*
 * Backs the startup screen. It supplies the analyze button's text and tooltip from licensing
 * features, decides whether the assessment-test entry is shown, and exposes two commands. Each
 * command only raises an event for an outside coordinator to handle the flow.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Menu;

namespace TelnoRen.ViewModel.Menu
{
    public class StartupViewVM : ReactiveObject, IStartupViewVM, IDisposable
    {
        private ICommand _showAnalyzeViewCommand;

        private ICommand _showAssessmentTestViewCommand;

        private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _showAssessmentTestProp;

        private readonly ReactiveUI.ObservableAsPropertyHelper<string> _analyzeTextProp;

        public bool ShowAssessmentTest => _showAssessmentTestProp.Value;


        /// <summary>
        /// Initialised with an empty delegate, so invoking it with no subscribers does nothing.
        /// </summary>
        public event Action AnalyzeFlowRequested = delegate {  };

        
        public event Action AssessmentTestFlowRequested = delegate {  };

        public StartupViewVM(ILicensedProductModel licensedProductModel)
        {
            // The button reads "Start" when the SkipUserSelection license feature is true and
            // "Analyze" otherwise. Until the feature emits, the text is the helper's default, null
            // for a string.
            _analyzeTextProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<StartupViewVM, string>( licensedProductModel.Features.Licenses.SkipUserSelection.Select((Func<bool, string>) (isHomeEdition => isHomeEdition ? "Start" : "Analyze")),  this,  (System.Linq.Expressions.Expression<System.Func<StartupViewVM, string>>)(p => p.AnalyzeButtonText), false);
            // Assessment test stays hidden (false) until the license feature emits.
            _showAssessmentTestProp = ReactiveUI.OAPHCreationHelperMixin.ToProperty<StartupViewVM, bool>( licensedProductModel.Features.Licenses.AssessmentTest, this, (System.Linq.Expressions.Expression<System.Func<StartupViewVM, bool>>)(v => v.ShowAssessmentTest), false, (System.Reactive.Concurrency.IScheduler)null);

        }
        
        public string AnalyzeButtonText => _analyzeTextProp.Value;

        /// <summary>
        /// Inserts the lowercased button text into a localized template, for example "analyze" when
        /// the text is "Analyze".
        /// </summary>
        public string AnalyzeButtonToolTipText =>
            Loc.Service.GetFormattedString("MainMenu.Tooltip.ClickToAnalyze", (object)AnalyzeButtonText.ToLowerInvariant());
        
        /// <summary>
        /// The command is created on first access and cached, so bindings get the same instance
        /// every time.
        /// </summary>
        public ICommand ShowAnalyzeViewCommand => _showAnalyzeViewCommand ?? (_showAnalyzeViewCommand = ReactiveUI.ReactiveCommand.Create((System.Action) (() => AnalyzeFlowRequested?.Invoke())));

        public ICommand ShowAssessmentTestViewCommand =>
            _showAssessmentTestViewCommand ?? (_showAssessmentTestViewCommand =ReactiveUI.ReactiveCommand.Create((System.Action)(() =>AssessmentTestFlowRequested?.Invoke())));
        
        public void Dispose()
        {
            _showAssessmentTestProp.Dispose();
            _analyzeTextProp?.Dispose();
        }
    }
}
