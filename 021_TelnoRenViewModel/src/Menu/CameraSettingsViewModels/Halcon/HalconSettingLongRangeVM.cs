/*
 * Adds the numeric range of a long-valued Halcon setting and a reset-to-default command to the
 * plain long view model. Default, Min, Max and Step each subscribe separately to NumericRange and
 * project one field of every emitted range into a ReactiveUI property. If that stream faults, the
 * error is logged and the property stops updating but keeps its last value. The reset itself is
 * handed to the setting.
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
    public class HalconSettingLongRangeVM : HalconSettingLongVM, ISettingValueLongRangeVM, ISettingExValueLongRangeVM
    {
        private readonly ObservableAsPropertyHelper<long?> _default;
        private readonly ObservableAsPropertyHelper<long?> _max;
        private readonly ObservableAsPropertyHelper<long?> _min;
        private readonly HSettingNumeric<long> _setting;

        private DelegateCommand _resetToDefaultValueCommand;
        private readonly ObservableAsPropertyHelper<long?> _step;

        public HalconSettingLongRangeVM(HSettingNumeric<long> setting)
            : base(setting)
        {
            _setting = setting;

            // When NumericRange emits null, the projection yields null for all four properties,
            // not zero.
            _default = _setting.NumericRange
                .Select(v => v?.Default)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Default)} value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Default);

            _min = _setting.NumericRange
                .Select(v => v?.Min)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Min)} value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Min);

            _max = _setting.NumericRange
                .Select(v => v?.Max)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Max)} value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Max);

            _step = _setting.NumericRange
                .Select(v => v?.Step)
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Step)} value");
                           return Observable.Empty<long?>();
                       })
                .ToProperty(this, x => x.Step);
        }

        /// <summary>
        /// These read null until the first range arrives, because the helpers start at
        /// default(long?).
        /// </summary>
        public long? Default => _default.Value;
        public long? Max => _max.Value;
        public long? Min => _min.Value;

        /// <summary>
        /// The command is built on first access and cached in the field, so all bindings share one
        /// instance.
        /// </summary>
        public ICommand ResetToDefaultValueCommand =>
            _resetToDefaultValueCommand ?? (_resetToDefaultValueCommand = new DelegateCommand(ResetToDefaultValue));

        /// <summary>
        /// Any exception from the setting's reset is logged as a warning and swallowed so that it
        /// does not escape the command.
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

        public long? Step => _step.Value;
    }
}
