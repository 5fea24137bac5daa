/*
 * Holds the enabled state of the analysis drawing toolbar and keeps the state model, settings
 * model and auto swing capture passed to its constructor.
 */
using TelnoRen.Logic;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.Menu
{
    public class AnalysisDrawingToolbarVM : ViewModelBase
    {
        private readonly AutoSwingCapture _autoSwingCapture;
        private readonly SettingsModel _settingsModel;
        private readonly StateModel _stateModel;
        private bool _isEnabled;

        public AnalysisDrawingToolbarVM(StateModel stateModel, SettingsModel settingsModel, AutoSwingCapture autoSwingCapture)
        {
            _stateModel = stateModel;
            _settingsModel = settingsModel;
            _autoSwingCapture = autoSwingCapture;
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            // The flag is stored through ViewModelBase.SetValue rather than by assigning the
            // field, so the base class handles the change.
            set { SetValue(ref _isEnabled, value); }
        }
    }
}
