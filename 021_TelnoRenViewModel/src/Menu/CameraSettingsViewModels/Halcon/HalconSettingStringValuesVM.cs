/*
 * Extends the string setting view model with the list of values offered by the setting's
 * observable Values, published as a bindable property.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingStringValuesVM : HalconSettingStringVM, ISettingExValuesStringVM
    {
        private readonly ObservableAsPropertyHelper<IReadOnlyList<string>> _values;

        public HalconSettingStringValuesVM(HSetting<string> setting) : base(setting)
        {
            // If the Values stream fails, the error is logged and an empty stream takes its place,
            // so the list keeps its last value (null if none arrived) instead of throwing.
            _values = setting.Values
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving the Values property");
                    return Observable.Empty<IReadOnlyList<string>>();
                })
                .ToProperty(this, x => x.Values);
        }

        public IReadOnlyList<string> Values => _values.Value;

    }
}
