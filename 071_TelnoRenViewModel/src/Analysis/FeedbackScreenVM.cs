/*
 * Tracks what a secondary feedback screen should show and whether it is visible. The constructor
 * subscribes to system-state changes, take open and close events, and the license type stream.
 * State holds a StudentScreenStateEnum name: Logo on Initialized or when the viewport A take
 * closes, Playback on Playback or when a viewport A take opens, and Capture on Capture. Visible
 * starts from the window settings, and each accepted write is saved back to them, gated on the
 * latest license type. Monitor moves are forwarded to whichever view subscribed to
 * RequestMoveToMonitor.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Windows;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Win32.Windowing;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class FeedbackScreenVM : ReactiveObject, IFeedbackScreenVM
    {
        /// <summary>
        /// Supplies the initial Visible value and receives every accepted Visible change.
        /// </summary>
        private readonly WindowSettings _windowSettings;
        private readonly ISystemStateModel _systemStateModel;

        public event Action<Monitor> RequestMoveToMonitor;

        #region Fields

        private bool _isDisposed;
        /// <summary>
        /// Holds the latest value delivered by the license subscription; CanShow and the Visible
        /// setter both read it.
        /// </summary>
        private MotionCatalystLicense.LicenseType _licenseType;
        private readonly DisposableGroup _subscriptions = new();
        private string _state;
        private FrameworkElement _videoImageControl;
        private bool _visible;
        /// <summary>
        /// Lazy, so the capture view model is created only on the first AnalysisCaptureVM access.
        /// </summary>
        private readonly Lazy<IAnalysisCaptureVM> _analysisCaptureVMLazy;

        #endregion

        public FeedbackScreenVM(
            IWorkModel workModel,
            ISystemStateModel systemStateModel,
            WindowSettings windowSettings,
            Lazy<IAnalysisCaptureVM> analysisCaptureVM,
            ILicensedProductModel productModel)
        {
            ArgumentNullException.ThrowIfNull(productModel);
            ArgumentNullException.ThrowIfNull(workModel);

            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _windowSettings = windowSettings ?? throw new ArgumentNullException(nameof(windowSettings));
            _analysisCaptureVMLazy = analysisCaptureVM ?? throw new ArgumentNullException(nameof(analysisCaptureVM));

            // This handler is removed directly in Dispose rather than through _subscriptions.
            _systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;

            workModel.TakeOpened += TakeOpened;
            workModel.TakeClosed += TakeClosed;

            // Detaches both take handlers when _subscriptions is disposed, so all take-event
            // cleanup happens in one place.
            _subscriptions.Add(Disposable.Create(() =>
                                                 {
                                                     workModel.TakeClosed -= TakeClosed;
                                                     workModel.TakeOpened -= TakeOpened;
                                                 }));

            _subscriptions.Add(productModel.LicenseType.SubCatchLog(OnLicenseTypeChanged));

            // Writes the backing field directly, so construction raises no change notification and
            // saves nothing.
            _visible = _windowSettings.StudentScreenEnabled;
            // Seeds State from the current system state; if that state is none of the three
            // handled values, State stays null.
            UpdateState(_systemStateModel.SystemState);
        }

        public void MoveToMonitor(Monitor monitor)
        {
            // With no subscriber the request is logged and dropped instead of invoking a null
            // event.
            if (RequestMoveToMonitor == null)
            {
                Log.VM.Error("Bug? No event handlers for RequestToMoveMonitors. StudentScreenWindow should be subscribed.");
                return;
            }

            RequestMoveToMonitor(monitor);
        }

        #region IFeedbackScreenVM Implementation

        public void Dispose()
        {
            // Repeated calls return here, so unsubscribing happens at most once.
            if (_isDisposed)
                return;

            try
            {
                _systemStateModel.SystemStateChanged -= WorkspaceSystemStateChanged;

                // Dispose of managed resources
                _subscriptions.Dispose();
            }
            finally
            {
                // Set in finally so the object counts as disposed even if unsubscribing or
                // disposing the group throws.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// True only for a Personal license; Client and Popup give false here even though they may
        /// still set Visible.
        /// </summary>
        public bool CanShow => _licenseType == MotionCatalystLicense.LicenseType.Personal;

        public IAnalysisCaptureVM AnalysisCaptureVM => _analysisCaptureVMLazy.Value;

        public bool Visible
        {
            get => _visible;
            set
            {
                // For Popup, Personal and Client the value is stored, notified and saved; Expired,
                // Invalid, NotActivated and any unlisted value throw. Example: with Expired,
                // setting Visible to true throws and _visible keeps its old value.
                var licenseType = _licenseType;
                switch (licenseType)
                {
                    case MotionCatalystLicense.LicenseType.Expired:
                    case MotionCatalystLicense.LicenseType.Invalid:
                    case MotionCatalystLicense.LicenseType.NotActivated:
                        throw new ArgumentOutOfRangeException();
                    case MotionCatalystLicense.LicenseType.Popup:
                    case MotionCatalystLicense.LicenseType.Personal:
                    case MotionCatalystLicense.LicenseType.Client:
                        this.RaiseAndSetIfChanged(ref _visible, value);
                        // Runs even when RaiseAndSetIfChanged saw no change, writing
                        // StudentScreenEnabled, the same setting read at construction.
                        _windowSettings.UpdateAndSaveIfNeeded(v => v.StudentScreenEnabled, value);
                        // Raised for State although State is unchanged, so anything bound to State
                        // re-reads it after visibility flips.
                        this.RaisePropertyChanged(nameof(State));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public string State
        {
            get => _state;
            // Private, so only system-state and take events change it.
            private set => this.RaiseAndSetIfChanged(ref _state, value);
        }

        public FrameworkElement VideoImageControl
        {
            get => _videoImageControl;
            set => this.RaiseAndSetIfChanged(ref _videoImageControl, value);
        }

        #endregion

        private void OnLicenseTypeChanged(MotionCatalystLicense.LicenseType licenseType)
        {
            _licenseType = licenseType;
        }

        /// <summary>
        /// Any other system state leaves State at its previous value.
        /// </summary>
        private void UpdateState(SystemStateEnum systemState)
        {
            switch (systemState)
            {
                case SystemStateEnum.Initialized:
                    State = StudentScreenStateEnum.Logo.ToString();
                    break;
                case SystemStateEnum.Playback:
                    State = StudentScreenStateEnum.Playback.ToString();
                    break;
                case SystemStateEnum.Capture:
                    State = StudentScreenStateEnum.Capture.ToString();
                    break;
            }
        }

        private void TakeOpened(TakeOpenedEventArgs args)
        {
            // only in single mode, in multi-mode we have at least 2 simultaneous videos, no single readout
            if (args.ViewPort != ViewPort.A)
                return;

            // Switches to Playback whatever the current system state is, including Capture.
            State = StudentScreenStateEnum.Playback.ToString();
        }

        private void TakeClosed(TakeClosedEventArgs args)
        {
            // only in single mode, in multi-mode we have at least 2 simultaneous videos, no single readout
            if (args.ViewPort != ViewPort.A)
                return;

            // Returns to Logo on close, even while the system state is Capture.
            State = StudentScreenStateEnum.Logo.ToString();
        }

        private void WorkspaceSystemStateChanged(SystemStateEnum systemState)
        {
            UpdateState(systemState);
        }
    }
}
