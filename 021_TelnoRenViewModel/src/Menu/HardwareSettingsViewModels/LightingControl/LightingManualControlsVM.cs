/*
 * A view model that exposes three manual lighting commands: on, off and dim. Each one passes the
 * user's action straight to the lighting control model. It also holds the dimming view model so
 * the same view can show dim settings next to the buttons.
 */
using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingManualControlsVM : ViewModelBase, ILightingManualControlsVM
    {
        private readonly LightingControlModel _lightingControlModel;

        public LightingManualControlsVM(LightingControlModel lightingControlModel, ILightingDimmingVM lightingDimmingVM)
        {
            _lightingControlModel = lightingControlModel;
            LightingDimmingVM = lightingDimmingVM;
        }

        private DelegateCommand _turnLightsOnCommand;

        /// <summary>
        /// Each command is created on first access and reused after that. Its handler calls the
        /// model through ?., so a null model turns the command into a no-op.
        /// </summary>
        public ICommand TurnLightsOnCommand => _turnLightsOnCommand ?? (_turnLightsOnCommand = new DelegateCommand(TurnLightsOn));

        private DelegateCommand _turnLightsOffCommand;

        public ICommand TurnLightsOffCommand => _turnLightsOffCommand ?? (_turnLightsOffCommand = new DelegateCommand(TurnLightsOff));

        private DelegateCommand _dimLightsCommand;

        public ICommand DimLightsCommand => _dimLightsCommand ?? (_dimLightsCommand = new DelegateCommand(DimLights));
        public ILightingDimmingVM LightingDimmingVM { get; }

        /// <summary>
        /// This only asks the model to dim. The dim level comes from wherever the model reads it,
        /// not from this class.
        /// </summary>
        private void DimLights()
        {
            _lightingControlModel?.LightsDim();
        }

        private void TurnLightsOn()
        {
            _lightingControlModel?.LightsOn();
        }

        private void TurnLightsOff()
        {
            _lightingControlModel?.LightsOff();
        }
    }
}
