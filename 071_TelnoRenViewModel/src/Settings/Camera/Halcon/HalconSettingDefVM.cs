/*
 * Abstract base that gives each Halcon setting view model a display name taken from its
 * definition's Key.
 */
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public abstract class HalconSettingDefVM : ReactiveObject, ISettingVM
{
    private readonly HSettingDef _hSettingDef;

    protected HalconSettingDefVM(HSettingDef hSettingDef)
    {
        _hSettingDef = hSettingDef;
    }

    /// <summary>
    /// Fetched from the definition on each access.
    /// </summary>
    public string Name => _hSettingDef.Key;
}
