/*
 * Condenses license and launch-monitor status into the single State string shown by the message
 * center. The license state comes from LicenseService.GetLicenseState at construction and on each
 * LicenseChanged event, and the expiry day counts are refreshed alongside it. A live DynamicData
 * pipeline tracks whether any new-type SkyTrak device reports itself unlicensed. That result only
 * surfaces in State while the license is ValidForever. Dispose detaches both the event handler and
 * the pipeline.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TelnoRen.Licensing;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities;
using MotionCatalyst.Logging;
using MelraLin.WPF.VM;
using MelraLin.Utils;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Reactive.Linq;
using DynamicData;

namespace TelnoRen.ViewModel.Licensing
{
    public class MessageCenterVM : ViewModelBase, IMessageCenterVM
    {
        private readonly LicenseService _licenseService;
        private readonly IDialogsVM _dialogsVM;
        private LicenseInfoStatesEnum _licenseStateEnum;
        private uint _licenseDaysUntilUpdateExpire;
        private uint _licenseDaysUntilValidExpire;
        private readonly DisposableGroup _cds = new DisposableGroup();
        private bool _isDisposed;
        private string _lmState;
        /// <summary>
        /// Value LmState takes while any SkyTrak device is unlicensed; an empty string means none
        /// is.
        /// </summary>
        private const string _skyTrakNotLicensed = "SkyTrakNotLicensed";

        public MessageCenterVM(LicenseService licenseService, IDialogsVM dialogsVM, ILaunchMonitorDevicesModel launchMonitorDevicesModel)
        {
            _licenseService = licenseService;
            _dialogsVM = dialogsVM;
            _licenseService.LicenseChanged += LicenseServiceOnLicenseChanged;
            // Keeps SkyTrakNew devices whose receiver currently reports not licensed, re-filtering
            // as that flag changes, and emits whether the resulting set is non-empty; the cast
            // requires each such receiver to implement IHardwareWithLicenseState.
            _cds.Add(launchMonitorDevicesModel.Devices.Connect().Filter(v => v.Identifier.Type == LaunchMonitorTypeEnum.SkyTrakNew)
                    .FilterOnObservable(v => ((IHardwareWithLicenseState)v.Receiver).IsLicensed.Select(a => !a)).ToCollection().Select(v => v.Count != 0)
                .SubCatchLog(SetLaunchMonitorState));

            // At construction, states outside this list are shown as ValidForever; later changes
            // in LicenseServiceOnLicenseChanged use the service state as returned.
            var stateList = new List<LicenseInfoStatesEnum>() { LicenseInfoStatesEnum.ValidForInsufficientVersion, LicenseInfoStatesEnum.Valid, LicenseInfoStatesEnum.Expired, LicenseInfoStatesEnum.Unlicensed, LicenseInfoStatesEnum.CorruptLicense };
            UpdateLicenseInformation();
            var state = LicenseService.GetLicenseState(_licenseService);
            SetLicenseState(stateList.Contains(state) ? state : LicenseInfoStatesEnum.ValidForever);
        }

        private void LicenseServiceOnLicenseChanged()
        {
            SetLicenseState(LicenseService.GetLicenseState(_licenseService));
            UpdateLicenseInformation();
        }

        private void SetLaunchMonitorState(bool anySkyTrakNotLicensed)
        {
            LmState = anySkyTrakNotLicensed ? _skyTrakNotLicensed : "";
        }

        private void UpdateLicenseInformation()
        {
            try
            {
                var licenseInformation = _licenseService.LicenseInformation;
                // Negative spans clamp to 0 and the cast drops the fraction: 10.9 days left gives
                // 10, and 3.5 days past gives 0. On an exception both counts keep their previous
                // values.
                LicenseDaysUntilValidExpire = (uint)Math.Max(0.0, (licenseInformation.LicenseExpires - DateTime.Now).TotalDays);
                LicenseDaysUntilUpdateExpire = (uint)Math.Max(0.0, (licenseInformation.UpdateExpires - DateTime.Now).TotalDays);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Unable to get license information");
            }
        }

        public uint LicenseDaysUntilUpdateExpire
        {
            get => _licenseDaysUntilUpdateExpire;
            set => SetValue(ref _licenseDaysUntilUpdateExpire, value);
        }

        public uint LicenseDaysUntilValidExpire
        {
            get => _licenseDaysUntilValidExpire;
            set => SetValue(ref _licenseDaysUntilValidExpire, value);
        }

        private void SetLicenseState(LicenseInfoStatesEnum newLicenseState)
        {
            LicenseStateEnum = newLicenseState;
        }

        private LicenseInfoStatesEnum LicenseStateEnum
        {
            get => _licenseStateEnum;
            set
            {
                if (_licenseStateEnum == value)
                    return;

                _licenseStateEnum = value;
                Log.VM.Debug($"{value}");
                // State is built from this value and LmState, so both setters notify it.
                RaisePropertyChanged(() => State);
            }
        }

        private string LmState
        {
            get => _lmState;
            set
            {
                if (_lmState == value)
                    return;

                _lmState = value;
                Log.VM.Debug($"{value}");
                RaisePropertyChanged(() => State);
            }
        }

        /// <summary>
        /// A new command is built on every read.
        /// </summary>
        public ICommand OpenLicenseDialogCommand => new DelegateCommand(ShowLicenseDialog);

        private void ShowLicenseDialog()
        {
            _dialogsVM.ShowLicenseDialog();
        }

        public string State
        {
            get
            {
                // A non-empty LmState replaces ValidForever; every other license state is shown by
                // name, which hides the launch-monitor state.
                if (LicenseStateEnum == LicenseInfoStatesEnum.ValidForever)
                {
                    if (!string.IsNullOrWhiteSpace(LmState))
                        return LmState;

                    return LicenseInfoStatesEnum.ValidForever.ToString();
                }

                return LicenseStateEnum.ToString();
            }
        }

        public void Dispose()
        {
            // Repeat calls are ignored; the flag is set in finally even if disposing throws.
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
