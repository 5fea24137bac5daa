/*
 * Offers the available sensor plate versions as a sorted, UI-bound list of selector view-models,
 * and exposes the model's current version as the matching list entry. A DynamicData pipeline turns
 * the model's available versions into selector view-models, sorts them by friendly name and binds
 * them on the UI dispatcher. The selected entry is derived by combining the model's current
 * version with that bound list. Setting it writes to the model and does not update the property
 * directly. Dispose tears down both subscriptions once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Utils.Rx;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class SensorPlateVersionsVM : ReactiveObject, ISensorPlateVersionsVM, IDisposable
    {
        public SensorPlateVersionsVM(ISensorPlateVersionModel sensorPlateVersionModel, ISchedulers schedulers)
        {
            if(schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers));
            }
            _sensorPlateVersionModel = sensorPlateVersionModel ?? throw new ArgumentNullException(nameof(sensorPlateVersionModel));

            // Ordinal comparison sorts by character code, so for example "B" comes before "a".
            IComparer<ISensorPlateVersionSelectorVM> comparer =  Comparer<ISensorPlateVersionSelectorVM>.Create((a, b) => string.Compare(a.FriendlyName, b.FriendlyName, StringComparison.Ordinal));

            // Each available version becomes a selector view-model; DisposeMany disposes those
            // that support it when they leave the list, and Publish with RefCount shares one
            // transformed stream among its subscribers.
            var allVersions = sensorPlateVersionModel.AllAvailableVersions.Connect()
                                                                          .Transform(v => new SensorPlateVersionSelectorVM(v) as ISensorPlateVersionSelectorVM)
                                                                          .DisposeMany()
                                                                          .Publish()
                                                                          .RefCount();

            // Binding after ObserveOn means the read-only collection is changed only on the UI
            // dispatcher; the subscription is kept in the composite disposable so that Dispose
            // stops it.
            _cds.Add(
                     allVersions
                        .Sort(comparer)
                        .ObserveOn(schedulers.UiDispatcher)
                        .Bind(out _sensorPlateVersions )
                        .Subscribe()
                    );
            
            // This must follow the Bind above, which is what assigns the collection observed here;
            // each time either the model's version or the list changes, the matching entry is
            // looked up again, and the result is null until a matching entry is present.
            _selectedSensorPlateVersionProp = sensorPlateVersionModel.SensorPlateVersion
                                                                     .CombineLatest(_sensorPlateVersions.ToObservableChangeSet().ToCollection(), (v, l) => l.FirstOrDefault(x => x.Version.Equals(v)))
                                                                     .Catch((Exception e) => 
                                                                     {
                                                                         Log.VM.Error(e, "Error when retrieving the ISensorPlateVersionSelectorVM instance");
                                                                         return Observable.Empty<ISensorPlateVersionSelectorVM>();
                                                                     })
                                                                     .ToProperty(this, vm => vm.SelectedSensorPlateVersion);
            
        }

        public ISensorPlateVersionSelectorVM SelectedSensorPlateVersion
        {
            get => _selectedSensorPlateVersionProp.Value;
            // Only the model is updated here; the getter reflects the change once the model's
            // SensorPlateVersion stream emits it.
            set => _sensorPlateVersionModel.Set(value.Version);
        }

        public ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> SensorPlateVersions  => _sensorPlateVersions;


        /// <summary>
        /// Repeated calls return at once, and the flag is set in finally, so a failure while
        /// disposing still marks the instance as disposed.
        /// </summary>
        public void Dispose()
        {
            if(_isDisposed)
            {
                return;
            }

            try
            {
                _selectedSensorPlateVersionProp.Dispose();
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private readonly ObservableAsPropertyHelper<ISensorPlateVersionSelectorVM> _selectedSensorPlateVersionProp;
        private readonly ISensorPlateVersionModel             _sensorPlateVersionModel;
        private readonly ReadOnlyObservableCollection<ISensorPlateVersionSelectorVM> _sensorPlateVersions;
        private bool _isDisposed;
        private readonly CompositeDisposable _cds = new CompositeDisposable();
    }
}
