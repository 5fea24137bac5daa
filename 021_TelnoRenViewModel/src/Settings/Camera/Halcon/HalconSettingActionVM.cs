/*
 * Exposes an action setting to the view: the command and the Value delegate both lead to Do, which
 * runs the setting's action and logs failures as warnings instead of rethrowing them.
 */
using MelraLin.Video.Halcon.Settings;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public sealed class HalconSettingActionVM : HalconSettingVM, ISettingExValueActionVM
    {
        private readonly HSettingAction _setting;
        private DelegateCommand _doCommand;

        public HalconSettingActionVM(HSettingAction setting)
            : base(setting)
        {
            _setting = setting;
        }

        public ICommand DoCommand
        {
            get { return _doCommand ?? (_doCommand = new DelegateCommand(Do)); }
        }

        public Action Value
        {
            get { return Do; }
            // Writes are ignored, so Value always returns a delegate to Do.
            set { }
        }

        public void Do()
        {
            try
            {
                _setting.Do();
            }
            catch (Exception exception)
            {
                Log.Video.Warn(exception, "Failed");
            }
        }
    }
}
