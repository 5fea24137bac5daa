/*
 * Non-generic base for view models of settings a video device takes at open time; it exposes an
 * override flag and a category. The flag flows from the setting's DoOverride stream into a
 * ReactiveUI property helper, and writes go straight back to that source. Create picks the typed
 * subclass for the setting's value type and hands it the device, which the typed layer needs when
 * a value changes.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public abstract class HalconSettingOpenVM : HalconSettingDefVM, ISettingOverrideVM
{
    #region Event Listeners (One-Way) ---------------------------------------------------------------

    #endregion

    #region Member Variables (Private) --------------------------------------------------------------

    private readonly ObservableAsPropertyHelper<bool> _override;
    private readonly HSettingOpenBase _hSetting;

    #endregion

    #region Constructors ----------------------------------------------------------------------------

    protected HalconSettingOpenVM(HSettingOpenBase hSetting, string category) : base(hSetting.Def)
    {
        _hSetting = hSetting ?? throw new ArgumentNullException(nameof(hSetting));
        Category = category;

        // ReSharper disable once ExplicitCallerInfoArgument
        _override = _hSetting.DoOverride
            .Catch((Exception e) =>
            {
                // A failing DoOverride stream is logged and swapped for an empty one, so Override
                // keeps its last value (false if nothing arrived yet) and stops updating instead
                // of faulting.
                Log.VM.Error(e, "Error when retrieving the Override value");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, x => x.Override);
    }

    #endregion

    #region Properties implementing 'ISettingVM' ----------------------------------------------------

    public bool Override
    {
        get => _override.Value;
        // The setter writes the source directly; the getter shows the new value only after
        // DoOverride emits it back through the helper.
        set => _hSetting.DoOverride.Value = value;
    }

    /// <summary>
    /// Set once from the constructor argument, not taken from the setting.
    /// </summary>
    public string Category { get; private set; }

    #endregion

    #region Methods (Public) ------------------------------------------------------------------------

    public static HalconSettingOpenVM? Create(IVideoDevice videoDevice, HSettingOpenBase hSetting, string category)
    {
        switch (hSetting)
        {
            case HSettingOpen<long> typedSetting:
                return new HalconSettingOpenLongVM(videoDevice, typedSetting, category);

            case HSettingOpen<double> typedSetting:
                return new HalconSettingOpenDoubleVM(videoDevice, typedSetting, category);

            case HSettingOpen<bool> typedSetting:
                return new HalconSettingOpenBoolVM(videoDevice, typedSetting, category);

            case HSettingOpen<string> typedSetting:
                return new HalconSettingOpenStringVM(videoDevice, typedSetting, category);
        }

        // Any other value type, for example HSettingOpen<int>, yields null, so callers must handle
        // a missing view model.
        return default;
    }

    #endregion
}
