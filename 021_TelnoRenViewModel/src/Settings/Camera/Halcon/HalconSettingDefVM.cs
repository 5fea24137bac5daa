/*
 * Base for setting view models that need only a setting definition: it keeps the definition and
 * shows its key as the display Name.
 */
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public abstract class HalconSettingDefVM : ReactiveObject, ISettingVM
    {
        private readonly HSettingDef _hSettingDef;

        protected HalconSettingDefVM(HSettingDef hSettingDef)
        {
            _hSettingDef = hSettingDef;
        }

        public string Name
        {
            get { return _hSettingDef.Key; }
        }
    }
}
