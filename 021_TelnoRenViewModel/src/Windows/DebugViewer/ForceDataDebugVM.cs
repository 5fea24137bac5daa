/*
 * Keeps a read-only list of force plate debug view models in step with the connected force plates.
 * Each device in the model's DynamicData source is wrapped in a ForcePlateDebugVM on the UI
 * scheduler, and DisposeMany disposes each wrapper when its device is removed or the pipeline
 * ends. Dispose ends the pipeline.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.WpfFramework.VM;
using DynamicData;
using TelnoRen.Installation.Info;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public class ForceDataDebugVM : ViewModelBase, IForceDataDebugVM
    {
        private readonly ReadOnlyObservableCollection<IForcePlateDebugVM> _forcePlates;

        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public ForceDataDebugVM(IForcePlateDevicesModel forcePlateDevicesModel,
                                IPressurePadDevicesModel pressurePadDevicesModel,
                                IDialogsVM dialogsVm,
                                ISettingsModel settings,
                                IApplicationPaths applicationPaths)
        {
            if (forcePlateDevicesModel == null)
            {
                throw new ArgumentNullException(nameof(forcePlateDevicesModel));
            }
            // Only forcePlateDevicesModel is checked; the other arguments are passed to each
            // ForcePlateDebugVM as they are.
            var devices = forcePlateDevicesModel.Devices.Connect()
                                                .ObserveOn(ThreadingDiscipline.UiScheduler)
                                                .Transform(forcePlate => (IForcePlateDebugVM)new ForcePlateDebugVM(forcePlate, dialogsVm, settings, pressurePadDevicesModel, applicationPaths))
                                                .DisposeMany();

            // Bind fills the read-only field and updates it on the UI scheduler; the pipeline, and
            // with it the list, does not change until Subscribe runs.
            _subscriptions.Add(devices.ObserveOn(ThreadingDiscipline.UiScheduler).Bind(out _forcePlates).Subscribe());
        }

        public ReadOnlyObservableCollection<IForcePlateDebugVM> ForcePlates => _forcePlates;

        /// <summary>
        /// Disposing the subscription also disposes every ForcePlateDebugVM still in the list
        /// through DisposeMany.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
