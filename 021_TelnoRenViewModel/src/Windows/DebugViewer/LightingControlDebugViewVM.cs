/*
 * Exposes a lighting control model's state as text properties, and its lights-on, dim and off
 * actions as commands, for a debug view. The constructor subscribes to the model's error,
 * connection, trigger and lighting-state events. It then replays the current error, connection and
 * both trigger states through the same handlers so bound views refresh. Each handler only raises
 * PropertyChanged, and the getters read the model again on every access. With a null model no
 * events are wired, but the text properties and commands assume a model was given.
 */
using EltaZa.LightingControl;
using MotionCatalyst.Logging;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Windows.DebugViewer
{
    public sealed class LightingControlDebugViewVM : MelraLin.WPF.VM.ViewModelBase, ILightingControlDebugViewVM
    {
        private readonly LightingControlModel? _model;
        private MelraLin.WPF.VM.DelegateCommand? _lightsOnCommand;
        private MelraLin.WPF.VM.DelegateCommand? _lightsDimCommand;
        private MelraLin.WPF.VM.DelegateCommand? _lightsOffCommand;


        public LightingControlDebugViewVM(LightingControlModel? model)
        {
            _model = model;
            if (model != null)
            {
                model.Error += ModelOnError;
                model.IsConnectedChanged += ModelOnIsConnectedChanged;
                model.TriggerEnabledChanged += ModelOnTriggerEnabledChanged;
                model.LightingStateChanged += ModelOnLightingStateChanged;

                // The replay passes this as the sender along with the model's stored last error
                // arguments. Lighting state has no replay call, unlike the other values.
                ModelOnError(this, model.LastErrorEventArgs);
                ModelOnIsConnectedChanged(this, new IsConnectedChangedEventArgs(model.IsConnected));
                ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, model.IsTrigger1Enabled));
                ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, model.IsTrigger2Enabled));

            }
            
        }

        


        private void ModelOnLightingStateChanged(object sender, LightingStateChangedEventArgs lightingStateChangedEventArgs)
        {
            RaisePropertyChanged(() => LightingStateText);
        }


        public string LightingStateText => _model!.LightingState.ToString();
        /// <summary>
        /// Trigger texts map true to "Enabled" and false to "Disabled". They read the model each
        /// time and cache nothing, so they stay current only if the change events fire.
        /// </summary>
        public string Trigger1StatusText => _model!.IsTrigger1Enabled ? "Enabled" : "Disabled";
        public string Trigger2StatusText => _model!.IsTrigger2Enabled ? "Enabled" : "Disabled";
        public string IsConnectedText => _model!.IsConnected ? "Connected" : "Disconnected";
        public string ErrorMessage => _model!.ErrorMessage;

        /// <summary>
        /// Each command is built on first access and reused afterwards, and it forwards straight to
        /// the matching model call.
        /// </summary>
        public ICommand LightsOnCommand => _lightsOnCommand ??= new(LightsOn);
        public ICommand LightsDimCommand => _lightsDimCommand ??= new(LightsDim);
        public ICommand LightsOffCommand => _lightsOffCommand ??= new(LightsOff);


        private void LightsOff()
        {
            _model!.LightsOff();
        }

        private void LightsDim()
        {
            _model!.LightsDim();
        }

        private void LightsOn()
        {
            _model!.LightsOn();
        }


        /// <summary>
        /// Only trigger IDs 1 and 2 have matching properties. Any other ID, for example 3, only
        /// writes an error log entry and raises no property change.
        /// </summary>
        private void ModelOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs args)
        {
            if(args.TriggerId == 1)
                RaisePropertyChanged(() => Trigger1StatusText);
            else if (args.TriggerId == 2)
                RaisePropertyChanged(() => Trigger2StatusText);
            else
            {
                Log.VM.Error("Not implemented trigger #" + args.TriggerId);
            }
        }

        private void ModelOnIsConnectedChanged(object sender, IsConnectedChangedEventArgs args)
        {
            RaisePropertyChanged(() => IsConnectedText);
        }

        private void ModelOnError(object sender, LightingControlErrorEventArgs args)
        {
            RaisePropertyChanged(() => ErrorMessage);
        }
    }
}
