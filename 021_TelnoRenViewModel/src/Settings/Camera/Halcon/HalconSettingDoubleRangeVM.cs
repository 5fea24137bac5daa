/*
 * Extends the double setting view model with the setting's numeric range and a reset command. The
 * constructor derives four read-only properties, Default, Min, Max and Step, each from its own
 * projection of the setting's NumericRange stream. Each property updates whenever a new range is
 * emitted. ResetToDefaultValueCommand runs the setting's reset and logs any failure instead of
 * throwing.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MotionCatalyst.Logging;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WPF.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingDoubleRangeVM : HalconSettingDoubleVM, ISettingExValueDoubleRangeVM
    {
        private readonly ObservableAsPropertyHelper<double?> _default;
        private readonly ObservableAsPropertyHelper<double?> _max;
        private readonly ObservableAsPropertyHelper<double?> _min;
        private readonly HSettingNumeric<double> _setting;
        private readonly ObservableAsPropertyHelper<double?> _step;

        private DelegateCommand _resetToDefaultValueCommand;

        public HalconSettingDoubleRangeVM(HSettingNumeric<double> setting)
            : base(setting)
        {
            _setting = setting;
            // A null range becomes null through v?.Default, so the property reads null rather than
            // failing.
            _default = _setting.NumericRange.Select(v => v?.Default)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Default value");
                           // Each projection has its own Catch, so an error logged here ends only
                           // this property's updates and leaves it at its last value.
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Default);
            _min = _setting.NumericRange.Select(v => v?.Min)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Min value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Min);
            _max = _setting.NumericRange.Select(v => v?.Max)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Max value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Max);
            _step = _setting.NumericRange.Select(v => v?.Step)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Step value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Step);
        }

        public double? Default
        {
            // Before the range stream emits, this is the helper's initial value, default(double?),
            // which is null.
            get { return _default.Value; }
        }

        public double? Max
        {
            get { return _max.Value; }
        }

        public double? Min
        {
            get { return _min.Value; }
        }

        public double? Step
        {
            get { return _step.Value; }
        }

        public ICommand ResetToDefaultValueCommand
        {
            // Created once on first access, so the view always binds to the same command instance.
            get { return _resetToDefaultValueCommand ?? (_resetToDefaultValueCommand = new DelegateCommand(ResetToDefaultValue)); }
        }

        /// <summary>
        /// Exceptions from the reset are logged as warnings and swallowed, so the command never
        /// throws into the view.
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
