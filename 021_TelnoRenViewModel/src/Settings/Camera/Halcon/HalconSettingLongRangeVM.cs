/*
 * Adds range information and a reset command to the long setting view model. Default, Min, Max and
 * Step are each fed by a separate subscription that picks one field from the setting's
 * NumericRange stream, so all four refresh together when a new range arrives. Resetting calls the
 * setting's own reset, and failures are logged rather than rethrown.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MotionCatalyst.Logging;
using MelraLin.Video.Halcon.Devices;
using MelraLin.WPF.VM;
using ReactiveUI;
using MelraLin.Video.Halcon.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingLongRangeVM : HalconSettingLongVM, ISettingExValueLongRangeVM
    {
        private readonly ObservableAsPropertyHelper<long?> _default;
        private readonly ObservableAsPropertyHelper<long?> _max;
        private readonly ObservableAsPropertyHelper<long?> _min;
        private readonly HSettingNumeric<long> _setting;
        private readonly ObservableAsPropertyHelper<long?> _step;

        private DelegateCommand _resetToDefaultValueCommand;

        public HalconSettingLongRangeVM(HSettingNumeric<long> setting)
            : base(setting)
        {
            _setting = setting;

            // The null-conditional projection turns a missing range into null instead of an
            // exception, and turns a long field into long?.
            _default = _setting.NumericRange.Select(v => v?.Default)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Default value");
                           // Returning an empty sequence completes this subscription, so after an
                           // error the property holds whatever it last showed and no longer tracks
                           // the range.
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Default);
            _min = _setting.NumericRange.Select(v => v?.Min)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Min value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Min);
            _max = _setting.NumericRange.Select(v => v?.Max)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Max value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Max);
            _step = _setting.NumericRange.Select(v => v?.Step)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Step value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Step);
        }

        public long? Default
        {
            // Reads null until the first range arrives, since ToProperty starts from
            // default(long?).
            get { return _default.Value; }
        }

        public long? Max
        {
            get { return _max.Value; }
        }

        public long? Min
        {
            get { return _min.Value; }
        }

        public ICommand ResetToDefaultValueCommand
        {
            // Built lazily and then cached, so repeated bindings share one command.
            get { return _resetToDefaultValueCommand ?? (_resetToDefaultValueCommand = new DelegateCommand(ResetToDefaultValue)); }
        }

        public long? Step
        {
            get { return _step.Value; }
        }

        /// <summary>
        /// A failing reset is only logged as a warning, so the command handler never throws back
        /// into the view.
        /// </summary>
        private void ResetToDefaultValue()
        {
            try
            {
                _setting.ResetToDefaultValue();
            }
            catch (Exception exception)
            {
                Log.VM.Warn(exception, "Failed");
            }
        }
    }
}
