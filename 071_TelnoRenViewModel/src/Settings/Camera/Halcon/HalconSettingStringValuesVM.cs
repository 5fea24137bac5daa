/*
 * String setting view model that also offers the list of allowed values. HalconSettingVM.Create
 * chooses it when the setting reports a non-empty list at creation.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Collections.Generic;
using System;
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingStringValuesVM : HalconSettingStringVM, ISettingExValuesStringVM
{
    #region Member Variables (Private) --------------------------------------------------------------

    private readonly ObservableAsPropertyHelper<IReadOnlyList<string>> _values;

    #endregion

    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingStringValuesVM(HSetting<string> setting) : base(setting)
    {
        _values = setting.Values
            .Catch((Exception e) =>
            {
                // A faulting Values stream is logged and replaced by an empty one, so Values keeps
                // its last list, or null if none arrived, and receives no further updates.
                Log.VM.Error(e, "Error when retrieving the Values property");
                return Observable.Empty<IReadOnlyList<string>>();
            })
            .ToProperty(this, x => x.Values);
    }

    #endregion

    #region Properties implementing 'ISettingValuesVM<string>' --------------------------------------

    public IReadOnlyList<string> Values => _values.Value;

    #endregion
}
