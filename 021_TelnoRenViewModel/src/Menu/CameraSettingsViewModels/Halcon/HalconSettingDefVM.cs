/*
 * Root of the Halcon setting view models: it keeps the setting definition and shows its Key as the
 * setting's Name.
 */
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public abstract class HalconSettingDefVM : ReactiveObject, ISettingVM
    {
        private readonly HSettingDef _hSettingDef;

        protected HalconSettingDefVM(HSettingDef hSettingDef)
        {
            _hSettingDef = hSettingDef;
        }

        public string Name => _hSettingDef.Key;
    }
}
