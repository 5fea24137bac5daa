using System;
using System.Linq;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel
{
    /// <summary>
    /// Tells the user when a take opened for playback (view port A or B) lost part of its device data:
    /// the take still opens, but the force or pressure data of the files listed in
    /// <see cref="TakeData.LoadFailures"/> could not be read, so graphs and visuals built on them stay
    /// empty. ViewModelConfiguration creates it at container build (AutoActivate).
    /// </summary>
    internal sealed class TakeDataLoadFailureNotifier : IDisposable
    {
        private readonly IToastVM _toastVM;
        private readonly DisposableGroup _cd = new();
        private bool _isDisposed;

        public TakeDataLoadFailureNotifier(IPlaybackModel playbackModel, IToastVM toastVM)
        {
            ArgumentNullException.ThrowIfNull(playbackModel);
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));

            // Each newly opened take is checked once; closing a view port (a null entry) says nothing.
            _cd.Add(playbackModel.ActivePlaybackTakeA
                .Merge(playbackModel.ActivePlaybackTakeB)
                .Where(entry => entry?.Take != null)
                .Select(entry => entry!.Take)
                .DistinctUntilChanged()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(Notify, e => Log.VM.Error(e, "Error while watching opened takes for data load failures")));
        }

        private void Notify(ITakeWithData take)
        {
            var failures = take.DataFromFiles?.LoadFailures;
            if (failures == null || failures.Count == 0)
            {
                return;
            }

            foreach (var failure in failures)
            {
                Log.VM.Warn($"Take {take.Entity?.Id}: {failure.Kind} file not loaded ({failure.Reason}): {failure.FilePath}");
            }

            var kinds = string.Join(", ", failures.Select(f => f.Kind).Distinct());
            _toastVM.ShowToast($"Some data of this recording could not be loaded ({kinds}); it is shown without it.");
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _cd.Dispose();
        }
    }
}
