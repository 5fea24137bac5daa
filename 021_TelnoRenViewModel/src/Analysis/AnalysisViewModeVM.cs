/*
 * Holds the analysis view mode as a reactive property, seeded once from the GUI settings' playback
 * view mode when constructed. Setting it raises a property-changed notification only when the new
 * value differs from the stored one, so WhenAnyValue subscribers see each distinct mode. Dispose
 * only sets a flag, and repeated calls return early.
 */
using ReactiveUI;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.ViewModel.Analysis
{
    public class AnalysisViewModeVM : ReactiveObject, IAnalysisViewModeVM
    {
        private bool _isDisposed;

        private ViewMode _analysisViewMode;

        public AnalysisViewModeVM(ISettingsModel settingsModel)
        {
            if (settingsModel == null) { throw new ArgumentNullException("settingsModel"); }
            // The settings are read only here, so later changes to the settings model are not
            // followed by this property.
            var initialMode = settingsModel.Gui.ViewModePlayback;

            this.AnalysisViewMode = initialMode;
        }

        public void Dispose()
        {
            if (_isDisposed) return;

            try
            {
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public ViewMode AnalysisViewMode
        {
            get { return _analysisViewMode; }
            set { this.RaiseAndSetIfChanged(ref _analysisViewMode, value); }
        }
    }
}
