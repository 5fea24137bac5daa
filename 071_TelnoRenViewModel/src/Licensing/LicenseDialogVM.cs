/*
 * View model for the licence dialog: it chooses which screen the dialog shows and exposes commands
 * for installing a key, starting a free trial, refreshing the remote check, going back and opening
 * the webshop. The constructor reads the licence service once to pick the starting state. After
 * that, the service's events and the two child screen view models drive state and property-change
 * notifications through subscriptions held in _cds. Key verification runs on a background task. If
 * the dialog unloads while the licence is invalid, the application is asked to exit, and Dispose
 * detaches all of these hooks.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core.Api.v2.Dto;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Licensing;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Utils;
using MelraLin.WpfFramework.VM;
using TelnoRen.Utilities;
using TelnoRen.Licensing.Core;
using TelnoRen.Utilities.Threads;
using Splat;
using BrowserHelper = TelnoRen.Utilities.BrowserHelper;

namespace TelnoRen.ViewModel.Licensing
{
	public sealed class LicenseDialogVM : ViewModelDialogBase, ILicenseDialogVM, IDisposable
    {
        /// <summary>
        /// Owns every event subscription made in the constructor, so one Dispose call in Dispose
        /// detaches them all.
        /// </summary>
        private readonly DisposableGroup _cds = [];
        private readonly ILicenseService _licenseService;

        private bool _isDisposed;
        /// <summary>
        /// Starts at the enum's default value, and SetState ignores a value equal to the current
        /// one. If the first state set equals that default, no change notification is raised for
        /// it.
        /// </summary>
        private LicenseDialogStatesEnum _stateEnum;
        private double _daysUntilTrialExpires;
        private string _daysUntilTrialExpiresDescription;
        /// <summary>
        /// Backing field for BackCommand.
        /// </summary>
        private ReactiveCommand<Unit,Unit> _cancelNewLicenseCommand;
        private ICommand _installLicenseCommand;
        private bool _isLicenseValid;
        private bool _canGoBack;
        private ICommand _goToWebshopCommand;
        private readonly Uri WebshopURI = new("https://shop.vendor.example/pages/subscriptions-overview");
        /// <summary>
        /// A no-op handler is attached here, so ShowFreeTrialDialog can raise the event even when
        /// nobody has subscribed.
        /// </summary>
        public event Action<IFreeTrialDialogVM> ShowFreeTrialDialogEvent = _ => {};
        private ReactiveCommand<Unit,Unit> _freeTrialCommand;
        private ICommand _installNewLicenseCommand;
        private bool _canInstallLicense;
        private bool _isTelnoRen;
        private readonly IApplicationModel _applicationModel;

        public LicenseDialogVM(
	        ILicenseService licenseService,
            ILicensedProductModel productModel,
            IApplicationModel applicationModel)
        {
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));
            _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));

            // The info screen must exist before the subscriptions below, because they attach to
            // its StateChanged event.
            InfoScreenVM = new LicenseDialogInfoScreenVM(_licenseService, productModel);

            RefreshLicenseCommand = ReactiveCommand.Create(RefreshLicense);
			IsTelnoRen = productModel.ProductType == MotionCatalystLicense.LicenseProducts.TelnoRen;

			NewScreenVM = new LicenseDialogNewScreenVM();

            // Register event handlers
            _cds.Add(Observable.FromEvent(h => licenseService.LicenseChanged += h, h => licenseService.LicenseChanged -= h).Subscribe(_ => OnLicenseChanged()));
            // When the remote check starts or stops, CanRefreshLicense and CanGoBack are
            // re-evaluated.
            _cds.Add(Observable.FromEvent<Response>(h => licenseService.RemoteVerificationChanged += h, h => licenseService.RemoteVerificationChanged -= h)
                .Subscribe(_ => OnRemoteLicenseVerificationChanged()));

            // The info screen's state only affects CloseButtonText, so only that property is
            // refreshed.
            _cds.Add(Observable.FromEvent<LicenseInfoStatesEnum>(h => InfoScreenVM.StateChanged += h, h => InfoScreenVM.StateChanged -= h)
                               .Subscribe(_ => LicenseInfoStateChanged()));

            _cds.Add(Observable.FromEvent(h => NewScreenVM.OkButtonClicked += h, h => NewScreenVM.OkButtonClicked -= h)
                               .Subscribe(_ => OnNewScreenVMOnOkButtonClicked()));

            // Each key edit recomputes CanInstallLicense from a cheap format check. The out value
            // is discarded and nothing is verified here.
            _cds.Add(Observable.FromEvent<string>(h => NewScreenVM.LicenseKeyChanged += h, h => NewScreenVM.LicenseKeyChanged -= h)
                               .Subscribe(key => CanInstallLicense = LicenseDialogNewScreenVM.LicenseKeyPerhapsValid(key, out _ )));

            // CanGoBack starts true; only OnRemoteLicenseVerificationChanged can change it
            // afterwards.
            CanGoBack = true;

            // The starting screen is chosen in order: no installed licence, then trial, otherwise
            // the info screen.
            if (!_licenseService.HasInstalledLicense())
            {
                SetState(LicenseDialogStatesEnum.NewLicenseState);
            }
            else if (_licenseService.IsTrial())
            {
                // The remaining time is clamped to 0–30 days and truncated. For example, 12.7 days
                // gives 12 and "12 days left", 45 days gives 30, and an expired trial gives 0.
                var trialExpireIn = _licenseService.LicenseInformation.LicenseExpires - DateTime.Now;
                var trialExpiry = MathHelper.Clamp(trialExpireIn.TotalDays, 0, 30);
                DaysUntilTrialExpires = (int)trialExpiry;
                DaysUntilTrialExpiresDescription = DaysUntilTrialExpires + " days left";

                // A trial goes to InfoState only when the remote check's verification code exceeds
                // 200. If any link in this chain is null, the comparison is false and TrialState
                // is used.
                if (_licenseService?.RemoteCheckResponse?.License.VerificationCode > 200)
                {
                    SetState(LicenseDialogStatesEnum.InfoState);
                }
                else
                {
                    SetState(LicenseDialogStatesEnum.TrialState);
                }
            }
            else
            {
                SetState(LicenseDialogStatesEnum.InfoState);
            }

            // Detached again in Dispose.
            DialogUnloaded += HandleDialogUnloaded;
        }

        /// <summary>
        /// IsLicenseValid asks the service directly, so this reflects the licence at the moment of
        /// unloading, not the last key attempt.
        /// </summary>
        private void HandleDialogUnloaded()
        {
            if (!IsLicenseValid)
            {
                _applicationModel.RequestExit(this);
            }
        }

        /// <summary>
        /// The work is queued onto the main UI thread with BeginInvoke, so bound properties change
        /// there and this handler does not wait for it.
        /// </summary>
        private void OnRemoteLicenseVerificationChanged()
        {
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() =>
            {
                this.RaisePropertyChanged(nameof(CanRefreshLicense));
                // Allow cancel if remote verification is not running anymore or if the license is not valid
                CanGoBack = !_licenseService.IsRemoteVerificationActive || !_licenseService.IsValid();
            });
        }

        private void OnLicenseChanged()
        {
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() => { this.RaisePropertyChanged(nameof(CanRefreshLicense)); });
        }
        public bool CanGoBack
        {
            get => _canGoBack;
            set => this.RaiseAndSetIfChanged(ref _canGoBack, value);
        }

        public bool CanInstallLicense
        {
            get => _canInstallLicense;
            private set => this.RaiseAndSetIfChanged(ref _canInstallLicense, value);
        }
        
        /// <summary>
        /// Commands are created lazily on first access and cached in their backing fields.
        /// </summary>
        public ICommand GoToWebshopCommand => _goToWebshopCommand ??= ReactiveCommand.Create(HandleGoToWebshop);

        /// <summary>
        /// NewUserState makes IsCloseButtonDefault false and CloseButtonText "Close".
        /// </summary>
        public ICommand InstallLicenseCommand => _installLicenseCommand ??= ReactiveCommand.Create(() =>
        {
	        SetState(LicenseDialogStatesEnum.NewUserState);
        });

        public ICommand InstallNewLicenseCommand => _installNewLicenseCommand ??= ReactiveCommand.Create(() =>
        {
	        // A blank key does nothing. Otherwise the dialog switches to InfoState at once,
	        // verification continues in the background, and any fault from the task is only
	        // logged.
	        if (string.IsNullOrWhiteSpace(NewScreenVM.LicenseKey)) return;

	        SetState(LicenseDialogStatesEnum.InfoState);

	        TaskUtils.OnError(HandleLicenseKeyChangedAsync(NewScreenVM.LicenseKey), x =>
		        Log.Licensing.Error(x, (StringIfNotFormattableStringAdapter)$"{nameof(HandleLicenseKeyChangedAsync)} failed"));
        });

		public ICommand FreeTrialCommand => _freeTrialCommand ??= ReactiveCommand.Create(ShowFreeTrialDialog);

        private void ShowFreeTrialDialog()
        {
            // Each invocation hands subscribers a new FreeTrialDialogVM.
            ShowFreeTrialDialogEvent(new FreeTrialDialogVM());
        }

        public bool IsTelnoRen
        {
	        get => _isTelnoRen;
	        private set => this.RaiseAndSetIfChanged(ref _isTelnoRen, value);
        }

        /// <summary>
        /// Computed on every read. OnLicenseChanged and OnRemoteLicenseVerificationChanged raise
        /// its change notification.
        /// </summary>
        public bool CanRefreshLicense
        {
            get => _licenseService.HasInstalledLicense() && 
                   !_licenseService.IsRemoteVerificationActive;
        }

        /// <summary>
        /// Command that runs a new check
        /// </summary>
        public ICommand RefreshLicenseCommand { get; }


        private void RefreshLicense()
        {
            // Completion is reported back through the service's RemoteVerificationChanged event.
            _licenseService.StartRemoteCheck();
        }

        private void HandleGoToWebshop()
        {
            BrowserHelper.Browser.TryOpenUrl(WebshopURI.AbsoluteUri);
        }

        private async Task HandleLicenseKeyChangedAsync(string licenseKey)
        {
            // The key is trimmed and verified on the thread pool. Any exception is logged and
            // counted as an invalid key, so this task itself does not fault for verification
            // errors.
            var isLicenseValid = await Task.Run(() =>
            {
                try
                {
                    Log.VM.Debug("Starting key validation process");
                    return _licenseService.VerifyAndInstallLicenseKey(licenseKey.Trim());
                }
                catch (Exception x)
                {
                    Log.VM.Error(x);
                    return false;
                }
            });

            IsLicenseValid = isLicenseValid;
        }

        /// <summary>
        /// Same choice as in the constructor, except that a trial always returns to TrialState
        /// whatever the remote check reported.
        /// </summary>
        public ICommand BackCommand => _cancelNewLicenseCommand ??= ReactiveCommand.Create(() =>
                                                               {
                                                                   if (!_licenseService.HasInstalledLicense())
                                                                   {
                                                                       SetState(LicenseDialogStatesEnum.NewLicenseState);
                                                                   }
                                                                   else if (_licenseService.IsTrial())
                                                                   {
                                                                       SetState(LicenseDialogStatesEnum.TrialState);
                                                                   }
                                                                   else
                                                                   {
                                                                       SetState(LicenseDialogStatesEnum.InfoState);
                                                                   }
                                                               });

        public string DaysUntilTrialExpiresDescription
        {
            get => _daysUntilTrialExpiresDescription;
            private set => this.RaiseAndSetIfChanged(ref _daysUntilTrialExpiresDescription, value);
        }

        public double DaysUntilTrialExpires
        {
            get => _daysUntilTrialExpires;
            private set => this.RaiseAndSetIfChanged(ref _daysUntilTrialExpires, value);
        }

        public void Dispose()
        {
            // Disposing twice is harmless. _isDisposed is set in finally, so a failing dispose is
            // not retried.
            if (_isDisposed) return;

            try
            {
                DialogUnloaded -= HandleDialogUnloaded;
                ((LicenseDialogInfoScreenVM)InfoScreenVM).Dispose();
                _cds.Dispose();
            }
            finally {
                _isDisposed=true;
            }
        }

        private void LicenseInfoStateChanged()
        {
            ThreadingDiscipline.Instance.MainUiThreadBeginInvoke(() => { this.RaisePropertyChanged(nameof(CloseButtonText)); });
        }

        private void OnNewScreenVMOnOkButtonClicked()
        {
            SetState(LicenseDialogStatesEnum.InfoState);
        }

        /// <summary>
        /// Store the internal states
        /// </summary>
        public string State => _stateEnum.ToString();

        /// <summary>
        /// The getter always queries the service. The setter only stores the field and raises a
        /// notification when that stored value changes.
        /// </summary>
        public bool IsLicenseValid
        {
            get => _licenseService.IsValid();
            private set => this.RaiseAndSetIfChanged(ref _isLicenseValid, value);
        }

        /// <summary>
        /// In InfoState, the four listed info states give "OK" and any other gives "Close". In
        /// other dialog states, TrialState, NewLicenseState and WarnReboot give "OK", and anything
        /// else, such as NewUserState, gives "Close".
        /// </summary>
        public string CloseButtonText
        {
            get
            {
                if (_stateEnum == LicenseDialogStatesEnum.InfoState)
                {
                    return InfoScreenVM.State switch
                    {
                        LicenseInfoStatesEnum.NoWarning => "OK",
                        LicenseInfoStatesEnum.WarnLicenseSoonExpireState => "OK",
                        LicenseInfoStatesEnum.WarnUpdatesSoonExpireState => "OK",
                        LicenseInfoStatesEnum.WarnInvalidLicense => "OK",
                        _ => "Close"
                    };
                }

                return _stateEnum switch
                {
                    LicenseDialogStatesEnum.TrialState => "OK",
                    LicenseDialogStatesEnum.NewLicenseState => "OK",
                    LicenseDialogStatesEnum.InfoState => "OK",
                    LicenseDialogStatesEnum.WarnReboot => "OK",
                    _ => "Close"
                };
            }
        }

        /// <summary>
        /// Only NewUserState stops the close button from being the default.
        /// </summary>
        public bool IsCloseButtonDefault
        {
            get { return _stateEnum != LicenseDialogStatesEnum.NewUserState; }
        }

        /// <summary>
        /// Setting the current state again is a no-op. Otherwise the three state-dependent
        /// properties are re-raised together.
        /// </summary>
        private void SetState(LicenseDialogStatesEnum newLicenseState)
        {
            if (_stateEnum == newLicenseState) 
                return;
            
            Log.VM.Debug( $"{newLicenseState}");
            
            _stateEnum = newLicenseState;
            
            this.RaisePropertyChanged( nameof(CloseButtonText));
            this.RaisePropertyChanged( nameof(IsCloseButtonDefault));
            this.RaisePropertyChanged(nameof(State));
        }

        public ILicenseDialogInfoScreenVM InfoScreenVM { get; }
        
        public ILicenseDialogNewScreenVM NewScreenVM { get; }
    }
}
