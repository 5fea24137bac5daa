/*
 * Keeps a UI-bound list of pressure pad devices in step with a DynamicData source list, showing
 * only devices whose balance plate version suits the PressurePadInfo from the setup. The
 * constructor filters the source on the given scheduler and binds the result. Add and remove
 * callbacks select or clear the device whose Address matches the stored one. An initial pick then
 * takes a matching, usable device from the current items. Each non-null selection is pushed as a
 * (device, info) pair through a one-item replay subject, so a late subscriber to SelectedAddress
 * still gets the latest pick.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.Utils;
using MelraLin.WpfFramework.VM;
using JetBrains.Annotations;
using TelnoRen.Model.Collect;
using TelnoRen.Model.Setup;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Collect;
using BalancePlateVersionEnum = MelraLin.Collect.Core.PressurePad.BalancePlateVersionEnum;

// ReSharper disable ArrangeThisQualifier

namespace TelnoRen.ViewModel
{
    public class PressurePadAddressMappingVM : ViewModelBase, IPressurePadAddressMappingVM
    {
        private readonly ReadOnlyObservableCollection<IPressurePadDevice> _pressurePadDevices;

        private readonly PressurePadInfo _pressurePadInfo;

        /// <summary>
        /// With a buffer of one, a subscriber that arrives after a selection at once receives only
        /// the latest (device, info) pair.
        /// </summary>
        private readonly ReplaySubject<Tuple<IPressurePadDevice, PressurePadInfo>> _selected = new ReplaySubject<Tuple<IPressurePadDevice, PressurePadInfo>>(bufferSize: 1);

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        private bool _isDisposed;

        private IPressurePadDevice _selectedDevice;

        public PressurePadAddressMappingVM([NotNull] PressurePadInfo pressurePadInfo, [NotNull] IObservableList<IPressurePadDevice> pressurePadDevices, [NotNull] IScheduler scheduler)
        {
            this._pressurePadInfo = pressurePadInfo;

            // Because the filter comes before OnItemAdded and OnItemRemoved, those callbacks only
            // see devices that pass the version check; a non-matching device with the right
            // Address is never selected.
            this._subscriptions.Add(pressurePadDevices.Connect()
                .ObserveOn(scheduler)
                .Filter(x => CanUseDeviceWithPressurePadInSetup(x, pressurePadInfo))
                .OnItemAdded(OnDeviceAdded)
                .OnItemRemoved(OnDeviceRemoved)
                .Bind(out this._pressurePadDevices, 25).Subscribe()
            );
            // This initial pick reads the source list directly and applies the same version
            // filter as PressurePadDevices.
            this.SelectedDevice = pressurePadDevices.Items.FirstOrDefault(v => v.Address.Equals(pressurePadInfo.Address) && CanUseDeviceWithPressurePadInSetup(v, pressurePadInfo));
        }

        public string Name => this._pressurePadInfo.Name;

        public ReadOnlyObservableCollection<IPressurePadDevice> PressurePadDevices => this._pressurePadDevices;

        public IObservable<Tuple<IPressurePadDevice, PressurePadInfo>> SelectedAddress => this._selected;

        public IPressurePadDevice SelectedDevice
        {
            get { return this._selectedDevice; }
            set
            {
                // A null value only clears the property; SelectedAddress emits nothing for it, so
                // subscribers keep the last pair.
                SetValue(ref this._selectedDevice, value);
                if (value == null)
                {
                    return;
                }

                // Runs even when the same device is set again, so the pair can be published more
                // than once.
                this._selected?.OnNext(new Tuple<IPressurePadDevice, PressurePadInfo>(value, this._pressurePadInfo));
            }
        }

        public void Dispose()
        {
            if (this._isDisposed)
            {
                return;
            }

            try
            {
                this._selected.Dispose();
                this._subscriptions.Dispose();
            }
            finally
            {
                this._isDisposed = true;
            }
        }

        /// <summary>
        /// For a setup of the 980 by 500 version, a device passes only when the detector reports
        /// BP2 from its Identifier, and for the 986 by 505 version only when it reports BP3. Every
        /// other setup version accepts any device. For example, a BP3 device is hidden from a BP2
        /// setup.
        /// </summary>
        private static bool CanUseDeviceWithPressurePadInSetup(IPressurePadDevice pressurePadDevice, PressurePadInfo pressurePadInSetup)
        {
            return
                TypeSwitch.ReturnOn<PressurePadVersion, bool>(pressurePadInSetup.Version)
                          .Case<PressurePadVersion06_SensorEdge_BalancePlate2_980By500>(_ => BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePadDevice.Identifier, null) == BalancePlateVersionEnum.BP2)
                          .Case<PressurePadVersion10_SensorEdge_BalancePlate3_986By505>(_ => BalancePlateVersionDetector.DetectBalancePlateVersion(pressurePadDevice.Identifier, null) == BalancePlateVersionEnum.BP3)
                          .Default(true)
                          .Result;
        }

        private void OnDeviceAdded([NotNull] IPressurePadDevice device)
        {
            if (device.Address.Equals(this._pressurePadInfo.Address))
            {
                this.SelectedDevice = device;
            }
        }

        private void OnDeviceRemoved([NotNull] IPressurePadDevice device)
        {
            if (device.Address.Equals(this._pressurePadInfo.Address))
            {
                // Only the device with the stored Address clears the selection; removing any other
                // device leaves it unchanged.
                this.SelectedDevice = null;
            }
        }
    }
}
