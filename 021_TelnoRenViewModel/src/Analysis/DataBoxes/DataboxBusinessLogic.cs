/*
 * Builds one DataBoxSlots per viewport, A and B, and exposes each set's slot cache and full entry
 * list. Each set is fed from its own playback entries list and from the shared live entries list.
 * A subscription keeps _viewMode in step with the analysis view mode, so SaveDataBoxLayout can
 * stamp each saved layout entry with the current mode. Saving happens only in Replay or Logger
 * state, and the GUI settings file is written only when SetDataBoxSelection returns true. Dispose
 * releases both slot sets and the subscription once.
 */
using DynamicData;
using DynamicData.Kernel;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using Splat;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public class DataboxBusinessLogic : IDisposable
    {
        private readonly DataBoxSlots _databoxSlotsA;
        private readonly DataBoxSlots _databoxSlotsB;

        private readonly ISettingsModel _settingsModel;
        private readonly ISystemStateModel _systemStateModel;
        private bool _isDisposed;
        private ViewMode _viewMode;
        private readonly CompositeDisposable _cds = new CompositeDisposable();

        #region constructors

        public DataboxBusinessLogic(AnalysisPlaybackModel analysisPlaybackModel, AnalysisEntriesLiveModel analysisEntriesLiveModel,
            ISystemStateModel systemStateModel,
            ISettingsModel settingsModel, IAnalysisViewModeVM analysisViewModeVM)
        {
            if (analysisEntriesLiveModel == null) { throw new ArgumentNullException(nameof(analysisEntriesLiveModel)); }
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));


            // Both slot sets get the same live entries list; only the viewport and the playback
            // entries source differ between A and B.
            _databoxSlotsA = new DataBoxSlots(ViewPort.A, systemStateModel, analysisViewModeVM, settingsModel, analysisPlaybackModel.ActiveAnalysisEntriesModelA.Entries, analysisEntriesLiveModel.Entries);
            _databoxSlotsB = new DataBoxSlots(ViewPort.B, systemStateModel, analysisViewModeVM, settingsModel, analysisPlaybackModel.ActiveAnalysisEntriesModelB.Entries, analysisEntriesLiveModel.Entries);

            // WhenAnyValue emits the current mode on subscribe and again on each change, so
            // _viewMode is set before the constructor returns; the subscription is held in _cds so
            // Dispose ends it.
            analysisViewModeVM.WhenAnyValue(v => v.AnalysisViewMode)
                .SubCatchLog(viewMode =>
                {
                    _viewMode = viewMode;
                }).AddTo(this._cds);
        }

        #endregion //constructors

        #region properties

        public IObservableCache<DataBoxSlots.AnalysisEntryAndSubView, int> DataBoxEntrySlotsA => _databoxSlotsA.EntryForSlot;
        public IObservableCache<DataBoxSlots.AnalysisEntryAndSubView, int> DataBoxEntrySlotsB => _databoxSlotsB.EntryForSlot;
        public IObservableList<AnalysisEntryWithToken> DataboxesAllEntriesA => _databoxSlotsA.AllEntries;
        public IObservableList<AnalysisEntryWithToken> DataboxesAllEntriesB => _databoxSlotsB.AllEntries;

        #endregion //properties

        #region Dispose

        public void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                // The finally block sets the flag even if one of these throws, so a later Dispose
                // call returns early and does not retry.
                this._databoxSlotsA.Dispose();
                this._databoxSlotsB.Dispose();
                this._cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        #endregion //Dispose

        public void SaveDataBoxLayout(int dataBoxIndex, ViewPort viewport, DataBoxType dataBoxType, string subView)
        {
            var systemState = _systemStateModel.SystemState;

            // In any other system state the call returns without recording or saving anything.
            if (!systemState.IsAnyOf(SystemStateEnum.Replay, SystemStateEnum.Logger)) { return; }

            // The mode stored in the layout entry is derived from the same system state that
            // passed the check above.
            var mode = DataBoxSlots.GetDataBoxMode(systemState);

            // The viewport is stored as its underlying int value, alongside the view mode last
            // seen from the subscription.
            var entry = new DataBoxLayoutEntry(_viewMode, mode, (int)viewport, dataBoxIndex, dataBoxType, subView);

            // The cast to SettingsFile<GuiSettings> throws InvalidCastException if Gui is some
            // other implementation.
            if (_settingsModel.Gui.Layout.SetDataBoxSelection(entry))
            {
                ((SettingsFile<GuiSettings>)_settingsModel.Gui).Save();
            }
        }
    }
}
