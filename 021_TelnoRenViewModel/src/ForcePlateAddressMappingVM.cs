/*
 * Keeps a UI-bound list of force plate devices in step with a DynamicData source list and tracks
 * the device whose Address matches the one stored in a ForcePlateInfo. The constructor binds the
 * source on the given scheduler and hooks add and remove callbacks. An added matching device
 * becomes the selection, and a removed one clears it. It then makes an initial pick from the items
 * already present. Each non-null selection is pushed as a (device, info) pair through a one-item
 * replay subject, so a late subscriber to SelectedAddress still gets the latest pick.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.WpfFramework.VM;
using JetBrains.Annotations;
using TelnoRen.Model.Setup;
using TelnoRen.ViewModel.Interfaces;
// ReSharper disable ArrangeThisQualifier

namespace TelnoRen.ViewModel
{
    public class ForcePlateAddressMappingVM : ViewModelBase, IForcePlateAddressMappingVM
    {
        private readonly ReadOnlyObservableCollection<IForcePlateDevice> _forcePlateDevices;

        private readonly ForcePlateInfo _forcePlateInfo;

        /// <summary>
        /// With a buffer of one, a subscriber that arrives after a selection at once receives only
        /// the most recent (device, info) pair, not earlier ones.
        /// </summary>
        private readonly ReplaySubject<Tuple<IForcePlateDevice, ForcePlateInfo>> _selected = new ReplaySubject<Tuple<IForcePlateDevice, ForcePlateInfo>>(bufferSize: 1);

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        
        private bool _isDisposed;

        private IForcePlateDevice _selectedDevice;

        public ForcePlateAddressMappingVM([NotNull] ForcePlateInfo forcePlateInfo, [NotNull] IObservableList<IForcePlateDevice> forcePlateDevices, [NotNull] IScheduler scheduler)
        {
            this._forcePlateInfo = forcePlateInfo;

            this._subscriptions.Add(forcePlateDevices.Connect()
                .ObserveOn(scheduler)
                .OnItemAdded(OnDeviceAdded)
                .OnItemRemoved(OnDeviceRemoved)
                .Bind(out this._forcePlateDevices, 25).Subscribe()
            );
            // Reads the items synchronously; when no device has the stored Address, FirstOrDefault
            // yields null and nothing is published.
            this.SelectedDevice = forcePlateDevices.Items.FirstOrDefault(v => v.Address.Equals(forcePlateInfo.Address));
        }

        public ReadOnlyObservableCollection<IForcePlateDevice> ForcePlateDevices => this._forcePlateDevices;

        public string Name => this._forcePlateInfo.Name;

        public IObservable<Tuple<IForcePlateDevice, ForcePlateInfo>> SelectedAddress => this._selected;

        public IForcePlateDevice SelectedDevice
        {
            get { return this._selectedDevice; }
            set
            {
                SetValue(ref this._selectedDevice, value);
                if (value == null)
                {
                    // A null selection only clears the property; SelectedAddress emits nothing, so
                    // subscribers keep the last pair.
                    return;
                }

                // Runs even when the value did not change, so reselecting the same device
                // publishes the pair again.
                this._selected?.OnNext(new Tuple<IForcePlateDevice, ForcePlateInfo>(value, this._forcePlateInfo));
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

        private void OnDeviceAdded([NotNull] IForcePlateDevice device)
        {
            if (device.Address.Equals(this._forcePlateInfo.Address))
            {
                this.SelectedDevice = device;
            }
        }

        private void OnDeviceRemoved([NotNull] IForcePlateDevice device)
        {
            if (device.Address.Equals(this._forcePlateInfo.Address))
            {
                // Only the device with the stored Address clears the selection; removing any other
                // device leaves it as is.
                this.SelectedDevice = null;
            }
        }
    }
}
