/*
 * Reduces licence state and SkyTrak launch-monitor licensing into one State string for a message
 * bar. Licence changes arrive through the service's LicenseChanged event. Device licensing arrives
 * through a DynamicData pipeline that reports whether any SkyTrak device is unlicensed. Both paths
 * store a value and raise a change of State, which picks the licence state first and falls back to
 * the launch-monitor message. Dispose removes the event handler and the pipeline subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Licensing;
using TelnoRen.Licensing.Core;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using Math = System.Math;

namespace TelnoRen.ViewModel.Licensing
{
    /// <summary>
    /// Gives one message-bar state: licence problems first, then an unlicensed SkyTrak launch
    /// monitor, and NoWarning otherwise.
    /// </summary>
    public class MessageCenterVM : ReactiveObject, IMessageCenterVM
    {
        private readonly LicenseService _licenseService;
        private readonly IDialogsVM _dialogsVM;

        private LicenseInfoStatesEnum _licenseStateEnum;
        private uint _licenseDaysUntilUpdateExpire;
        private uint _licenseDaysUntilValidExpire;
        private bool _isDisposed;
        /// <summary>
        /// Value exposed through State when a SkyTrak device is unlicensed and the licence state is
        /// NoWarning.
        /// </summary>
        private const string SkyTrakNotLicensed = "SkyTrakNotLicensed";
        private string _lmState;
        private readonly DisposableGroup _cds = [];

        public MessageCenterVM(
            LicenseService licenseService,
            IDialogsVM dialogsVM,
            ILaunchMonitorDevicesModel launchMonitorDevicesModel)
        {
            _licenseService = licenseService;
            _dialogsVM = dialogsVM;

            // This handler is removed in Dispose.
            _licenseService.LicenseChanged += LicenseServiceOnLicenseChanged;
            
            // only focus on SkyTrak launch monitors
            var lms = launchMonitorDevicesModel.Devices
                .Connect()
                .Filter(v =>
                    v.Identifier.Type == LaunchMonitorTypeEnum.SkyTrak);

            // A SkyTrak device is kept only while its receiver is IHardwareWithLicenseState and
            // IsLicensed is false; any other receiver never passes. The kept set becomes a count,
            // so two unlicensed devices still give a single true.
            _cds.Add(lms.FilterOnObservable(v => v.Receiver is MelraLin.Collect.Core.IHardwareWithLicenseState licensed ? licensed.IsLicensed.Select(a => !a) : Observable.Return(false))
                        .ToCollection()
                        .Select(v => v.Count > 0)
                        .SubCatchLog(SetLaunchMonitorState));

            // Take all license states that should be shown on a Message bar (the warning states its
            // view has)
            var msgBarStates = new List<LicenseInfoStatesEnum>
            {
                LicenseInfoStatesEnum.WarnUpdatesSoonExpireState,
                LicenseInfoStatesEnum.WarnUpdatesExpiredState,
                LicenseInfoStatesEnum.WarnLicenseSoonExpireState,
                LicenseInfoStatesEnum.WarnNewVersionState
            };

            // The day counts are filled before the first state is set.
            UpdateLicenseInformation();
            var savedState = LicenseService.GetLicenseState(_licenseService);

            // At start only the four message-bar warnings are shown and any other saved state
            // becomes NoWarning. Later changes in LicenseServiceOnLicenseChanged take the
            // service's state unfiltered.
            var initialState = msgBarStates.Contains(savedState) ? 
                savedState : LicenseInfoStatesEnum.NoWarning;
            SetLicenseState(initialState);
        }

        private void LicenseServiceOnLicenseChanged()
        {
            // State changes are raised here before the day counts are refreshed.
            SetLicenseState(LicenseService.GetLicenseState(_licenseService));
            UpdateLicenseInformation();
        }

        private void SetLaunchMonitorState(bool anySkyTrakNotLicensed)
        {
            // The empty string means no launch monitor message; State then falls back to NoWarning.
            LmState = anySkyTrakNotLicensed ? SkyTrakNotLicensed : "";
        }

        private void UpdateLicenseInformation()
        {
            try
            {
                var info = _licenseService.LicenseInformation;

                // Past dates clamp to 0 before the cast, and fractions are truncated. For example,
                // -3.2 days gives 0 and 5.9 days gives 5. A failure to read the information leaves
                // the previous counts and only logs.
                LicenseDaysUntilValidExpire = (uint) Math.Max(0.0, (info.LicenseExpires - DateTime.Now).TotalDays);
                LicenseDaysUntilUpdateExpire = (uint) Math.Max(0.0, (info.UpdateExpires - DateTime.Now).TotalDays);
            }
            catch (Exception x)
            {
                Log.VM.Error(x, "Unable to get license information");
            }
        }

        public uint LicenseDaysUntilUpdateExpire
        {
            get => _licenseDaysUntilUpdateExpire;
            set => this.RaiseAndSetIfChanged(ref _licenseDaysUntilUpdateExpire, value);
        }

        public uint LicenseDaysUntilValidExpire
        {
            get => _licenseDaysUntilValidExpire;
            set => this.RaiseAndSetIfChanged(ref _licenseDaysUntilValidExpire, value);
        }

        private void SetLicenseState(LicenseInfoStatesEnum newLicenseState)
        {
            LicenseStateEnum = newLicenseState;
        }

        /// <summary>
        /// Store the current license state internally
        /// </summary>
        private LicenseInfoStatesEnum LicenseStateEnum
        {
            get => _licenseStateEnum;
            set
            {
                // Only a real change is logged and raises State.
                if (_licenseStateEnum == value) return;
                _licenseStateEnum = value;
                Log.VM.Debug( $"{value}");
                this.RaisePropertyChanged(nameof(State));
            }
        }

        private string LmState
        {
            get => _lmState;
            set
            {
                if (_lmState == value) return;
                _lmState = value;
                Log.VM.Debug( $"{value}");
                this.RaisePropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public ICommand OpenLicenseDialogCommand => ReactiveCommand.Create(ShowLicenseDialog);

        private void ShowLicenseDialog()
        {
            _dialogsVM.ShowLicenseDialog();
        }

        /// <summary>
        /// Store the internal states
        /// </summary>
        public string State
        {
            // A licence state takes priority; the launch monitor message appears only when the
            // licence state is NoWarning.
            get
            {
                // For example, NoWarning with LmState "SkyTrakNotLicensed" gives that string,
                // while a blank or null LmState gives "NoWarning".
                if (LicenseStateEnum == LicenseInfoStatesEnum.NoWarning)
                {
                    return !string.IsNullOrWhiteSpace(LmState) ? LmState : LicenseInfoStatesEnum.NoWarning.ToString();
                }

                return LicenseStateEnum.ToString();
            }
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Dispose()
        {
            // Disposing twice is harmless, and _isDisposed is set even if disposal throws.
            if (_isDisposed)
                return;

            try
            {
                _cds.Dispose();
                _licenseService.LicenseChanged -= LicenseServiceOnLicenseChanged;
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
