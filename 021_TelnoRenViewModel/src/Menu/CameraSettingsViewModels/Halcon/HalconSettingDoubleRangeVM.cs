/*
 * Adds the setting's numeric range and a reset command to the double setting view model. Default,
 * Min, Max and Step are each a separate ReactiveUI property fed by the same NumericRange stream,
 * and each takes one field from every emitted range. A stream error is logged and stops updates
 * only for that property, which keeps its last value. The reset command is built on first use and
 * hands the reset to the setting, logging any failure.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingDoubleRangeVM : HalconSettingDoubleVM, ISettingValueDoubleRangeVM, ISettingExValueDoubleRangeVM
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

            // A null range maps to null, so the view sees no default rather than zero. Min, Max
            // and Step below follow the same rule.
            _default = _setting.NumericRange
                .Select(v => v?.Default)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Default)} value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Default);

            _min = _setting.NumericRange
                .Select(v => v?.Min)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Min)} value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Min);

            _max = _setting.NumericRange
                .Select(v => v?.Max)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Max)} value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Max);

            _step = _setting.NumericRange
                .Select(v => v?.Step)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Step)} value");
                           return Observable.Empty<double?>();
                       })
                .ToProperty(this, x => x.Step);
        }

        /// <summary>
        /// Each range property reads null until NumericRange emits its first range, because the
        /// helpers start at default(double?).
        /// </summary>
        public double? Default => _default.Value;
        public double? Max => _max.Value;
        public double? Min => _min.Value;
        public double? Step => _step.Value;

        /// <summary>
        /// The command is created lazily and cached, so every read returns the same instance.
        /// </summary>
        public ICommand ResetToDefaultValueCommand =>
            _resetToDefaultValueCommand ?? (_resetToDefaultValueCommand = new DelegateCommand(ResetToDefaultValue));

        /// <summary>
        /// Exceptions are logged and swallowed so that a failed reset does not escape the command.
        /// </summary>
        private void ResetToDefaultValue()
        {
            try
            {
                _setting.ResetToDefaultValue();
            }
            catch (Exception e)
            {
                Log.VM.Warn(e, "Failed");
            }
        }
    }
}
