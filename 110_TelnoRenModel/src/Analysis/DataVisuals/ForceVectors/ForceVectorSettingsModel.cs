/*
 * Keeps the force-vector display options as observable properties, seeding each from the persisted
 * general settings at construction and persisting user changes through paired Set methods that
 * write the settings first and then publish the value. Whether force vectors are shown is stored
 * separately for live and playback use, and a system-state subscription swaps in the matching
 * stored flag whenever the state changes. Data availability is computed by two combined streams,
 * one active in Stopped or LiveAnalyzing and one in Playback, which both write the same property.
 * Moment-arm availability mirrors the motion capture model, and Dispose releases every property
 * and subscription once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.DataVisuals.ForceVectors
{
    /// <summary>
    /// Implements both the settings interface and IDisposable; the owner must call Dispose to end
    /// the four subscriptions made in the constructor.
    /// </summary>
    public sealed class ForceVectorSettingsModel : IForceVectorSettingsModel, IDisposable
    {
        /// <summary>
        /// Starts false and changes only when one of the combined streams below emits in a matching
        /// state, which needs every combined source to have produced at least one value.
        /// </summary>
        private readonly ObservableProperty<bool> _isDataAvailable = new ObservableProperty<bool>(false);
        private readonly ObservableProperty<bool> _showForceVectors;
        /// <summary>
        /// Seeded from the ShowForcesPerFoot setting rather than a setting of its own, and
        /// afterwards changed only by SetIsForcesPerFootAvailable, which does not persist anything.
        /// </summary>
        private readonly ObservableProperty<bool> _isForcesPerFootAvailable;
        private readonly ObservableProperty<bool> _showForcesPerFoot;
        private readonly ObservableProperty<bool> _showForcesCombined;
        private readonly ObservableProperty<bool> _showCoordinateSystem;
        private readonly ObservableProperty<bool> _showForceVectorDecomposition;
        private readonly ObservableProperty<bool> _showMomentArm;
        private readonly ObservableProperty<bool> _showLineOfAction;
        private readonly ObservableProperty<bool> _showDistanceLabel;
        private readonly ObservableProperty<bool> _canShowMomentArm;
        private readonly ObservableProperty<Color> _vectorCombinedColor;
        private readonly ObservableProperty<Color> _vectorFrontColor;
        private readonly ObservableProperty<Color> _vectorBackColor;
        private readonly ObservableProperty<DataVisualsArrowSizeEnum> _size;
        /// <summary>
        /// Makes Dispose a no-op after its first call.
        /// </summary>
        private bool _isDisposed;
        private readonly ISettingsModel _settingsModel;
        private readonly ISystemStateModel _systemStateModel;
        /// <summary>
        /// Collects every constructor subscription so Dispose can end them together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        public ForceVectorSettingsModel(ISettingsModel settingsModel,
            ICaptureSources captureSources,
            IPlaybackModel playbackModel,
            ILicensedProductModel productModel,
            ISystemStateModel systemStateModel,
            IMotionCaptureSettingsModel motionCaptureSettingsModel)
        {
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

            // Computed from the current state so ShowForceVectors holds a sensible value before
            // the state observable emits anything.
            bool currentShowForceVectors = GetCurrentShowForceVectorsValue(_systemStateModel.SystemState);
            _showForceVectors = new ObservableProperty<bool>(currentShowForceVectors);
            _isForcesPerFootAvailable = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesPerFoot);
            _showForcesPerFoot = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesPerFoot);
            _showForcesCombined = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForcesCombined);
            _showCoordinateSystem = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowCoordinateSystem);
            _showForceVectorDecomposition = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowForceVectorDecomposition);
            _showMomentArm = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowMomentArm);
            _showLineOfAction = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowLineOfAction);
            _showDistanceLabel = new ObservableProperty<bool>(_settingsModel.General.ForceVectors.ShowDistanceLabel);
            // Seeded from the current value and then kept in step by the subscription at the end
            // of the constructor.
            _canShowMomentArm = new ObservableProperty<bool>(motionCaptureSettingsModel.IsMocapAvailableAndChecked.Value);

            _vectorCombinedColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorCombinedColor);
            _vectorFrontColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorFrontColor);
            _vectorBackColor = new ObservableProperty<Color>(_settingsModel.General.ForceVectors.VectorBackColor);
            _size = new ObservableProperty<DataVisualsArrowSizeEnum>(_settingsModel.General.ForceVectors.DataVisualsArrowSizeEnum);

            // Each state change replaces the visible flag with the stored one for that state, so
            // moving from LiveAnalyzing to Playback shows ShowForceVectorsPlayback and drops
            // whatever was shown live.
            systemStateModel.SystemStateObservable
                .Subscribe(state => { _showForceVectors.Value = GetCurrentShowForceVectorsValue(state); })
                .AddTo(_subscriptions);

            // Capture availability: the Where lets Stopped through, but IsEnabledCapture yields
            // false there, so entering Stopped clears the flag. For example, LiveAnalyzing with
            // the feature enabled and one ForcePlate source gives true, while the same inputs in
            // Stopped give false. ToCollection turns each DynamicData change set into the full
            // current source list. States matched by neither stream leave the last value in place.
            systemStateModel.SystemStateObservable
                .CombineLatest(productModel.Features.Analysis.IsForceVectorsEnabled,
                    captureSources.Sources.Connect().ToCollection(),
                    (state, enabledInSettings, sources) => (state, enabledInSettings, sources))
                .Where(v => v.state == SystemStateEnum.Stopped || v.state == SystemStateEnum.LiveAnalyzing)
                .Select(v => IsEnabledCapture(v.enabledInSettings, v.sources, v.state))
                .Subscribe(v => { _isDataAvailable.Value = v; })
                .AddTo(_subscriptions);

            // Playback availability is recomputed only while the state is Playback; the state is
            // filtered after the combine, so take or flag changes in other states write nothing.
            systemStateModel.SystemStateObservable
                .CombineLatest(productModel.Features.Analysis.IsForceVectorsEnabled,
                    playbackModel.ActivePlaybackTakeA,
                    playbackModel.ActivePlaybackTakeB,
                    (state, enabledInSettings, takeA, takeB) => (state, enabledInSettings, takeA, takeB))
                .Where(v => v.state == SystemStateEnum.Playback)
                .Select(v => IsEnabledPlayback(v.enabledInSettings, v.takeA, v.takeB))
                .Subscribe(v => { _isDataAvailable.Value = v; })
                .AddTo(_subscriptions);

            // Keeps CanShowMomentArm equal to the motion capture flag; the subscription is stored
            // so Dispose ends it.
            motionCaptureSettingsModel.IsMocapAvailableAndChecked.Subscribe(v => { _canShowMomentArm.Value = v; })
                .AddTo(_subscriptions);
        }

        /// <summary>
        /// Stopped and LiveAnalyzing share the live flag, and any state other than Playback also
        /// falls back to it.
        /// </summary>
        private bool GetCurrentShowForceVectorsValue(SystemStateEnum state)
        {
            switch (state)
            {
                case SystemStateEnum.Stopped:
                case SystemStateEnum.LiveAnalyzing:
                    return _settingsModel.General.ForceVectors.ShowForceVectorsLive;
                case SystemStateEnum.Playback:
                    return _settingsModel.General.ForceVectors.ShowForceVectorsPlayback;
                default:
                    return _settingsModel.General.ForceVectors.ShowForceVectorsLive;
            }
        }

        /// <summary>
        /// True only when all three hold; an empty source list, or one with no ForcePlate device,
        /// gives false even with the feature enabled in LiveAnalyzing.
        /// </summary>
        private static bool IsEnabledCapture(bool enabledInSettings,
            IEnumerable<ICaptureModelSource> captureSources,
            SystemStateEnum state)
            => enabledInSettings && state == SystemStateEnum.LiveAnalyzing &&
               captureSources.Any(c => c.DeviceType == DeviceType.ForcePlate);

        /// <summary>
        /// The null-conditional chain treats a missing take entry or a missing Take as having no
        /// force data, and one take with force data is enough. For example, takeA null and takeB
        /// with force data, with the feature enabled, gives true.
        /// </summary>
        private static bool IsEnabledPlayback(bool enabledInSettings,
            PlaybackModelTakeEntry takeA,
            PlaybackModelTakeEntry takeB)
            => enabledInSettings && (takeA?.Take?.HasForceData()  == true || takeB?.Take?.HasForceData()  == true);

        /// <summary>
        /// The flag is set in finally, so if one of the Dispose calls throws, a later call returns
        /// at once instead of retrying the rest.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                _isDataAvailable.Dispose();
                _showForceVectors.Dispose();
                _isForcesPerFootAvailable.Dispose();
                _showForcesPerFoot.Dispose();
                _showForcesCombined.Dispose();
                _showCoordinateSystem.Dispose();
                _showForceVectorDecomposition.Dispose();
                _showMomentArm.Dispose();
                _showLineOfAction.Dispose();
                _showDistanceLabel.Dispose();
                _canShowMomentArm.Dispose();

                _vectorCombinedColor.Dispose();
                _vectorFrontColor.Dispose();
                _vectorBackColor.Dispose();
                _size.Dispose();

                _subscriptions.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public IObservableProperty<bool> IsDataAvailable => _isDataAvailable;
        public IObservableProperty<bool> ShowForceVectors => _showForceVectors;
        /// <summary>
        /// Persists to the live or playback flag according to the current state; in any other state
        /// nothing is saved but the observable still changes, and the next state change overwrites
        /// it from settings.
        /// </summary>
        public void SetShowForceVectors(bool value)
        {
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Stopped:
                case SystemStateEnum.LiveAnalyzing:
                    _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForceVectorsLive, value);
                    break;
                case SystemStateEnum.Playback:
                    _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForceVectorsPlayback, value);
                    break;
            }
            _showForceVectors.Value = value;
        }

        public IObservableProperty<Color> VectorCombinedColor => _vectorCombinedColor;
        /// <summary>
        /// Writes the setting before publishing so anything reacting to the new colour finds the
        /// stored settings already updated; the front and back colour setters below follow the same
        /// order.
        /// </summary>
        public void SetVectorCombinedColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorCombinedColor, value);
            _vectorCombinedColor.Value = value;
        }

        public IObservableProperty<Color> VectorFrontColor => _vectorFrontColor;
        public void SetVectorFrontColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorFrontColor, value);
            _vectorFrontColor.Value = value;
        }

        public IObservableProperty<Color> VectorBackColor => _vectorBackColor;
        public void SetVectorBackColor(Color value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.VectorBackColor, value);
            _vectorBackColor.Value = value;
        }

        public IObservableProperty<bool> IsForcesPerFootAvailable => _isForcesPerFootAvailable;
        /// <summary>
        /// Only updates the in-memory value; the settings stay as they are, so a new instance
        /// starts again from the ShowForcesPerFoot setting.
        /// </summary>
        public void SetIsForcesPerFootAvailable(bool value)
        {
            _isForcesPerFootAvailable.Value = value;
        }

        public IObservableProperty<bool> ShowForcesPerFoot => _showForcesPerFoot;
        /// <summary>
        /// Changes the stored ShowForcesPerFoot setting, which is also what a new instance uses to
        /// seed IsForcesPerFootAvailable.
        /// </summary>
        public void SetShowForcesPerFoot(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForcesPerFoot, value);
            _showForcesPerFoot.Value = value;
        }

        public IObservableProperty<bool> ShowForcesCombined => _showForcesCombined;
        public void SetShowForcesCombined(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForcesCombined, value);
            _showForcesCombined.Value = value;
        }

        public IObservableProperty<DataVisualsArrowSizeEnum> Size => _size;
        /// <summary>
        /// Persists to the setting named DataVisualsArrowSizeEnum, the same one the constructor
        /// reads to seed Size.
        /// </summary>
        public void SetSize(DataVisualsArrowSizeEnum value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.DataVisualsArrowSizeEnum, value);
            _size.Value = value;
        }

        public IObservableProperty<bool> ShowCoordinateSystem => _showCoordinateSystem;
        public void SetShowCoordinateSystem(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowCoordinateSystem, value);
            _showCoordinateSystem.Value = value;
        }

        public IObservableProperty<bool> ShowForceVectorDecomposition => _showForceVectorDecomposition;
        public void SetShowForceVectorDecomposition(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowForceVectorDecomposition, value);
            _showForceVectorDecomposition.Value = value;
        }

        public IObservableProperty<bool> ShowMomentArm => _showMomentArm;
        /// <summary>
        /// Stores the user's choice regardless of CanShowMomentArm; the two are kept apart and not
        /// combined here.
        /// </summary>
        public void SetShowMomentArm(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowMomentArm, value);
            _showMomentArm.Value = value;
        }

        public IObservableProperty<bool> ShowLineOfAction => _showLineOfAction;
        public void SetShowLineOfAction(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowLineOfAction, value);
            _showLineOfAction.Value = value;
        }

        public IObservableProperty<bool> ShowDistanceLabel => _showDistanceLabel;
        public void SetShowDistanceLabel(bool value)
        {
            _settingsModel.General.UpdateAndSaveIfNeeded(v => v.ForceVectors.ShowDistanceLabel, value);
            _showDistanceLabel.Value = value;
        }

        /// <summary>
        /// Has no setter; its value follows only the motion capture subscription made in the
        /// constructor.
        /// </summary>
        public IObservableProperty<bool> CanShowMomentArm => _canShowMomentArm;
    }
}
