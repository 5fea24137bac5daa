/*
 * Drives the license dialog: it picks which screen to show from the license service, moves between
 * the Registration, Trial, NewLicense and MachineState screens through SetState, and installs a
 * typed key on a worker thread. Events from the license service and from the two screen view
 * models are bridged with Observable.FromEvent into one disposable group. Several of their
 * handlers hop to the main UI thread before raising property changes. If the dialog unloads while
 * the license service reports no valid license, the application is asked to exit. Dispose drops
 * those subscriptions and the unload handler.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Utils;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Licensing
{
    public sealed class LicenseDialogVM : ViewModelDialogBase, ILicenseDialogVM
    {
        private readonly ILicenseService _licenseService;
        private readonly IApplicationModel _applicationModel;

        /// <summary>
        /// Owns every event subscription made in the constructor; disposing it detaches them all at
        /// once.
        /// </summary>
        private readonly DisposableGroup _cds = new();
        /// <summary>
        /// Opened in the system browser by GoToWebshopCommand.
        /// </summary>
        private readonly Uri WebshopURI = new Uri("https://shop.example/pages/subscriptions-overview");

        private bool _isDisposed;
        private LicenseDialogStatesEnum _stateEnum;
        private double _daysUntilTrialExpires;
        private string _daysUntilTrialExpiresDescription;
        private DelegateCommand _cancelNewLicenseCommand;
        private ICommand _installLicenseCommand;
        private bool _isLicenseValid;
        private bool _canGoBack;
        private ICommand _goToWebshopCommand;
        private DelegateCommand _freeTrialCommand;
        private ICommand _installNewLicenseCommand;
        private bool _canInstallLicense;
        private bool _isTelnoRen;

        /// <summary>
        /// Starts with an empty handler, so ShowFreeTrialDialog can invoke it even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<IFreeTrialDialogVM> ShowFreeTrialDialogEvent = a => { };

        public LicenseDialogVM(ILicenseService licenseService, ILicensedProductModel productModel, IApplicationModel applicationModel)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));

            InfoScreenVM = new LicenseDialogInfoScreenVM(_licenseService, productModel);
            RefreshLicenseCommand = new DelegateCommand(RefreshLicense);
            IsTelnoRen = productModel.ProductType == MotionCatalystLicense.LicenseProducts.TelnoRen;

            NewScreenVM = new LicenseDialogNewScreenVM();

            // The license service handlers do their work through MainUiThreadBeginInvoke, so the
            // property changes they raise happen on the main UI thread.
            _cds.Add(Observable.FromEvent(h => licenseService.LicenseChanged += h, h => licenseService.LicenseChanged -= h).Subscribe(_ => OnLicenseChanged()));
            _cds.Add(Observable.FromEvent<TelnoRen.Licensing.Core.Api.v2.Dto.Response>(h => licenseService.RemoteVerificationChanged += h, h => licenseService.RemoteVerificationChanged -= h).Subscribe(_ => OnRemoteLicenseVerificationChanged()));
            _cds.Add(Observable.FromEvent<LicenseInfoStatesEnum>(h => InfoScreenVM.StateChanged += h, h => InfoScreenVM.StateChanged -= h).Subscribe(_ => LicenseInfoStateChanged()));
            _cds.Add(Observable.FromEvent(h => NewScreenVM.OkButtonClicked += h, h => NewScreenVM.OkButtonClicked -= h).Subscribe(_ => OnNewScreenVMOnOkButtonClicked()));
            // Keeps CanInstallLicense in step with the key typed on the new-license screen, using
            // only the quick LicenseKeyPerhapsValid check, not real verification.
            _cds.Add(Observable.FromEvent<string>(h => NewScreenVM.LicenseKeyChanged += h, h => NewScreenVM.LicenseKeyChanged -= h).Subscribe(key =>
            {
                CanInstallLicense = LicenseDialogNewScreenVM.LicenseKeyPerhapsValid(key, out _);
            }));

            CanGoBack = true;
            // Initial screen: no installed license shows Registration, a trial shows Trial or
            // MachineState, and any other installed license shows MachineState.
            if (!_licenseService.HasInstalledLicense())
            {
                SetState(LicenseDialogStatesEnum.Registration);
            }
            else if (_licenseService.IsTrial())
            {
                // Whole days left, clamped to 0..30; for example 12.7 days left gives 12 and "12
                // days left", 45 days gives 30, and an expired trial gives 0.
                TimeSpan timeSpan = _licenseService.LicenseInformation.LicenseExpires - DateTime.Now;
                double val = MelraLin.Utils.MathHelper.Clamp(timeSpan.TotalDays, 0.0, 30.0);
                DaysUntilTrialExpires = (int)val;
                DaysUntilTrialExpiresDescription = DaysUntilTrialExpires + " days left";
                // A trial whose remote check reported a verification code above 200 goes to
                // MachineState; with no remote response the lifted comparison is false and Trial
                // is shown.
                if (_licenseService?.RemoteCheckResponse?.License.VerificationCode > 200)
                {
                    SetState(LicenseDialogStatesEnum.MachineState);
                }
                else
                {
                    SetState(LicenseDialogStatesEnum.Trial);
                }
            }
            else
            {
                SetState(LicenseDialogStatesEnum.MachineState);
            }

            // Unsubscribed again in Dispose.
            DialogUnloaded += HandleDialogUnloaded;
        }

        /// <summary>
        /// Closing the dialog without a valid license requests application exit, passing this view
        /// model as the sender.
        /// </summary>
        private void HandleDialogUnloaded()
        {
            if (IsLicenseValid)
                return;

            _applicationModel.RequestExit(this, null);
        }

        private void OnRemoteLicenseVerificationChanged()
        {
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() =>
            {
                RaisePropertyChanged(() => CanRefreshLicense);
                // Back is disabled only while a remote verification is running and the license is
                // already valid.
                CanGoBack = !_licenseService.IsRemoteVerificationActive || !_licenseService.IsValid();
            });
        }

        private void OnLicenseChanged()
        {
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() =>
            {
                RaisePropertyChanged(() => CanRefreshLicense);
            });
        }

        public bool CanGoBack
        {
            get => _canGoBack;
            set => SetValue(ref _canGoBack, value);
        }

        public bool CanInstallLicense
        {
            get => _canInstallLicense;
            private set => SetValue(ref _canInstallLicense, value);
        }

        public ICommand GoToWebshopCommand
        {
            get { return _goToWebshopCommand ?? (_goToWebshopCommand = new DelegateCommand(HandleGoToWebshop)); }
        }

        public ICommand InstallLicenseCommand
        {
            get
            {
                return _installLicenseCommand ?? (_installLicenseCommand = new DelegateCommand(() =>
                {
                    SetState(LicenseDialogStatesEnum.NewLicense);
                }));
            }
        }

        public ICommand InstallNewLicenseCommand
        {
            get
            {
                // Switches to MachineState at once, then verifies in the background; the task is
                // not awaited, so failures reach only the log through TaskUtils.OnError. The
                // command can execute only while CanInstallLicense is true.
                return _installNewLicenseCommand
                    ??= new DelegateCommand(
                        () =>
                        {
                            SetState(LicenseDialogStatesEnum.MachineState);
                            TaskUtils.OnError(HandleLicenseKeyChangedAsync(NewScreenVM.LicenseKey), x => Log.Licensing.Error(x, "HandleLicenseKeyChangedAsync failed"));
                        }, () => CanInstallLicense);
            }
        }

        public DelegateCommand FreeTrialCommand
        {
            get { return _freeTrialCommand ?? (_freeTrialCommand = new DelegateCommand(ShowFreeTrialDialog)); }
        }

        private void ShowFreeTrialDialog()
        {
            ShowFreeTrialDialogEvent.Invoke(new FreeTrialDialogVM());
        }

        public bool IsTelnoRen
        {
            get => _isTelnoRen;
            private set => SetValue(ref _isTelnoRen, value);
        }

        /// <summary>
        /// Refresh is offered only with an installed license and no remote verification already in
        /// progress; the service event handlers above raise its change notification.
        /// </summary>
        public bool CanRefreshLicense => _licenseService.HasInstalledLicense() && !_licenseService.IsRemoteVerificationActive;
        public ICommand RefreshLicenseCommand { get; }

        private void RefreshLicense()
        {
            _licenseService.StartRemoteCheck();
        }

        private void HandleGoToWebshop()
        {
            BrowserHelper.Browser.TryOpenUrl(WebshopURI.AbsoluteUri);
        }

        /// <summary>
        /// Verification runs on a thread-pool thread with the key trimmed of surrounding
        /// whitespace; any exception is logged and counts as an invalid key.
        /// </summary>
        private async Task HandleLicenseKeyChangedAsync(string licenseKey)
        {
            var isLicWedValid = await Task.Run(delegate
            {
                try
                {
                    Log.VM.Debug("Starting key validation process");
                    return _licenseService.VerifyAndInstallLicenseKey(licenseKey.Trim());
                }
                catch (Exception e)
                {
                    Log.VM.Error(e);
                    return false;
                }
            });

            IsLicenseValid = isLicWedValid;
        }

        public ICommand BackCommand
        {
            get
            {
                // Returns to the screen that matches the current license, as the constructor does,
                // except that a trial always goes back to Trial without looking at the remote
                // check.
                return _cancelNewLicenseCommand ?? (_cancelNewLicenseCommand = new DelegateCommand(() =>
                {
                    if (!_licenseService.HasInstalledLicense())
                    {
                        SetState(LicenseDialogStatesEnum.Registration);
                        return;
                    }

                    if (_licenseService.IsTrial())
                    {
                        SetState(LicenseDialogStatesEnum.Trial);
                        return;
                    }

                    SetState(LicenseDialogStatesEnum.MachineState);
                }));
            }
        }

        public string DaysUntilTrialExpiresDescription
        {
            get => _daysUntilTrialExpiresDescription;
            private set => SetValue(ref _daysUntilTrialExpiresDescription, value);
        }

        public double DaysUntilTrialExpires
        {
            get => _daysUntilTrialExpires;
            private set => SetValue(ref _daysUntilTrialExpires, value);
        }

        public void Dispose()
        {
            // Repeat calls do nothing; the flag is set in finally, so a dispose that throws is not
            // retried.
            if (_isDisposed)
                return;

            try
            {
                DialogUnloaded -= HandleDialogUnloaded;
                ((LicenseDialogInfoScreenVM)InfoScreenVM).Dispose();
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void LicenseInfoStateChanged()
        {
            // In MachineState the close label depends on the info screen's state, so it is
            // re-evaluated whenever that state changes.
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() =>
            {
                RaisePropertyChanged(() => CloseButtonText);
            });
        }

        private void OnNewScreenVMOnOkButtonClicked()
        {
            SetState(LicenseDialogStatesEnum.MachineState);
        }

        public string State => _stateEnum.ToString();

        public bool IsLicenseValid
        {
            // Read straight from the license service, so it reflects the current license rather
            // than the last value assigned.
            get => _licenseService.IsValid();
            private set => SetValue(ref _isLicenseValid, value);
        }

        public string CloseButtonText
        {
            get
            {
                // In MachineState the label follows the info screen: OK for ValidForever,
                // ValidForInsufficientVersion, Valid and Unlicensed, and Close for any other info
                // state.
                if (_stateEnum == LicenseDialogStatesEnum.MachineState)
                {
                    return InfoScreenVM.State switch
                    {
                        LicenseInfoStatesEnum.ValidForever => "OK",
                        LicenseInfoStatesEnum.ValidForInsufficientVersion => "OK",
                        LicenseInfoStatesEnum.Valid => "OK",
                        LicenseInfoStatesEnum.Unlicensed => "OK",
                        _ => "Close"
                    };
                }

                // On other screens Registration, Trial and Expired get OK; NewLicense and any
                // other state get Close.
                return _stateEnum switch
                {
                    LicenseDialogStatesEnum.Registration => "OK",
                    LicenseDialogStatesEnum.Trial => "OK",
                    LicenseDialogStatesEnum.MachineState => "OK",
                    LicenseDialogStatesEnum.Expired => "OK",
                    _ => "Close"
                };
            }
        }

        /// <summary>
        /// The close button is the default button on every screen except NewLicense.
        /// </summary>
        public bool IsCloseButtonDefault => _stateEnum != LicenseDialogStatesEnum.NewLicense;

        private void SetState(LicenseDialogStatesEnum newLicenseState)
        {
            // Setting the current state again returns early and raises no notifications.
            if (_stateEnum == newLicenseState)
                return;

            Log.VM.Debug($"{newLicenseState}");

            _stateEnum = newLicenseState;

            RaisePropertyChanged(() => CloseButtonText);
            RaisePropertyChanged(() => IsCloseButtonDefault);
            RaisePropertyChanged(() => State);
        }

        public ILicenseDialogInfoScreenVM InfoScreenVM { get; }
        public ILicenseDialogNewScreenVM NewScreenVM { get; }
    }
}
