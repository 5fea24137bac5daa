/*
 * Exposes on, off and dim actions for the lights as lazily created commands, each forwarding
 * directly to the lighting model. It also carries the shared dimming view model so the view can
 * bind dimming settings next to the buttons.
 */
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware.Lights;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingManualControlsVM : ViewModelBase, ILightingManualControlsVM
    {
        private readonly LightingControlModel _lightingControlModel;

        private DelegateCommand _turnLightsOnCommand;
        private DelegateCommand _turnLightsOffCommand;
        private DelegateCommand _dimLightsCommand;


        /// <summary>
        /// Neither argument is null-checked here. The ?. calls below make each command do nothing
        /// when no model was given.
        /// </summary>
        public LightingManualControlsVM(LightingControlModel lightingControlModel, ILightingDimmingVM lightingDimmingVM)
        {
            _lightingControlModel = lightingControlModel;

            LightingDimmingVM = lightingDimmingVM;
        }

        /// <summary>
        /// Each command is created on first access and cached in its backing field.
        /// </summary>
        public ICommand TurnLightsOnCommand =>
            _turnLightsOnCommand ?? (_turnLightsOnCommand = new DelegateCommand(TurnLightsOn));

        public ICommand TurnLightsOffCommand =>
            _turnLightsOffCommand ?? (_turnLightsOffCommand = new DelegateCommand(TurnLightsOff));

        public ICommand DimLightsCommand =>
            _dimLightsCommand ?? (_dimLightsCommand = new DelegateCommand(DimLights));

        public ILightingDimmingVM LightingDimmingVM { get; }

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
