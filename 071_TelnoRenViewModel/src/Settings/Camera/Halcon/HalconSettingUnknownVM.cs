/*
 * Fallback view model for device settings that no typed view model handles. It reads and writes
 * the raw untyped value directly on the setting, with no reactive caching.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System.Reactive.Concurrency;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public sealed class HalconSettingUnknownVM : HalconSettingVM, ISettingExValueObjectVM
{
    #region Member Variables (Private) --------------------------------------------------------------

    private readonly HSetting _hSetting;

    #endregion

    #region Constructors ----------------------------------------------------------------------------
    public HalconSettingUnknownVM(HSetting hSetting) : base(hSetting)
    {
        _hSetting = hSetting;
    }

    #endregion

    #region Properties implementing 'ISettingValueObjectVM' ----------------------------------------------------

    public object? Value
    {
        // Evaluated on every read: when the setting is not readable, the placeholder text "???" is
        // returned instead of the raw value.
        get => _hSetting.CanRead.Value ? _hSetting.RawValue.O : "???";
        // Writes go straight to the raw value, without the readability check the getter uses.
        set => _hSetting.RawValue.O = value;
    }
    #endregion

    #region Event Handler (Private) -----------------------------------------------------------------

    private void Invalidated()
    {
        // ReSharper disable once ExplicitCallerInfoArgument
        this.RaisePropertyChanged(nameof(Value));
    }

    #endregion
}
