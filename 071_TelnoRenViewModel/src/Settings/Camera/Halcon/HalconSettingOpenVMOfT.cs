/*
 * Generic layer of the open-setting view models, holding the typed value and the device it belongs
 * to. Reads come from the setting's Value stream. Writes first close the device, and only then
 * store the value and persist the open settings through the device's configurator.
 */
using System.Reactive.Linq;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Halcon;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Halcon.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public class HalconSettingOpenVM<T> : HalconSettingOpenVM, ISettingValueVM<T>
{
    #region Event Listeners (One-Way) ---------------------------------------------------------------

    #endregion

    #region Member Variables (Private) --------------------------------------------------------------

    private readonly ObservableAsPropertyHelper<T> _value;
    private readonly HSettingOpen<T> _hSetting;
    private readonly IVideoDevice _videoDevice;

    #endregion

    #region Constructors ----------------------------------------------------------------------------

    protected HalconSettingOpenVM(IVideoDevice videoDevice, HSettingOpen<T> hSetting, string category) : base(hSetting, category)
    {
        _videoDevice = videoDevice;
        _hSetting = hSetting;

        // For value types such as long the null check never removes anything; for string it skips
        // null emissions, so Value keeps the last non-null text.
        _value = _hSetting.Value
            .Where(v => v != null)
            .ToProperty(this, x => x.Value);
    }

    #endregion

    #region Properties implementing 'ISettingValueVM<T>' --------------------------------------------

    public T Value
    {
        get => _value.Value;
        set
        {
            // Returns at once. If closing faults or is canceled, nothing is written, and Value
            // changes only after the continuation stores it and the stream emits.
            _videoDevice.CloseAsync().ContinueWith(_ =>
            {
                _hSetting.Value.Value = value;
                ((HalconConfigurator)_videoDevice.GetConfig()).SerializeOpenSettings();
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnRanToCompletion).ForgetAsync();
        }
    }

    #endregion
}
