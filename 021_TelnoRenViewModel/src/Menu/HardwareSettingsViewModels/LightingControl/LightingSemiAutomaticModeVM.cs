/*
 * A view model for the lighting semi-automatic mode, with two triggers whose on/off state lives in
 * the lighting control model. The toggle commands ask the model to flip a trigger. This class
 * learns about the new state only through the model's TriggerEnabledChanged event, which raises
 * the matching property notification. ResetToDefaults sends the default trigger states from a new
 * LightingControlSettings object to the model.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.ProgramSettings.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels.LightingControl
{
    public class LightingSemiAutomaticModeVM : ViewModelBase, ILightingSemiAutomaticModeVM, INotifyPropertyChanged
    {
        private readonly LightingControlModel _model;

        public LightingSemiAutomaticModeVM(LightingControlModel model)
        {
            // A null model throws at once, because every property and command reads from it.
            _model = model ?? throw new ArgumentNullException(nameof(model));

            // The constructor subscribes first and then calls the handler once for each trigger,
            // so bindings get the current states at startup.
            model.TriggerEnabledChanged += ModelOnTriggerEnabledChanged;

            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, model.IsTrigger1Enabled));
            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, model.IsTrigger2Enabled));
        }
        public bool IsTrigger1Enabled => _model.IsTrigger1Enabled;

        public bool IsTrigger2Enabled => _model.IsTrigger2Enabled;

        /// <summary>
        /// The defaults come from a new settings instance and go through the model. Notifications
        /// follow only if the model raises its change event.
        /// </summary>
        public void ResetToDefaults()
        {
            LightingControlSettings defaultSettings = new LightingControlSettings();

            _model.ToggleTrigger1(defaultSettings.SemiAutomaticMode.Trigger1Enabled);
            _model.ToggleTrigger2(defaultSettings.SemiAutomaticMode.Trigger2Enabled);
        }

        private DelegateCommand _toggleTrigger1Command;

        public ICommand ToggleTrigger1Command => _toggleTrigger1Command ?? (_toggleTrigger1Command = new DelegateCommand(ToggleTrigger1));

        private DelegateCommand _toggleTrigger2Command;

        public ICommand ToggleTrigger2Command => _toggleTrigger2Command ?? (_toggleTrigger2Command = new DelegateCommand(ToggleTrigger2));

        /// <summary>
        /// Only trigger ids 1 and 2 are handled. Any other id from the model throws
        /// NotSupportedException inside the event call.
        /// </summary>
        private void ModelOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs args)
        {
            switch (args.TriggerId)
            {
                case 1:
                    RaisePropertyChanged(() => IsTrigger1Enabled);
                    UpdateTrigger1Text(args.Enabled);
                    break;
                case 2:
                    RaisePropertyChanged(() => IsTrigger2Enabled);
                    UpdateTrigger2Text(args.Enabled);
                    break;
                default:
                    throw new NotSupportedException("Unknown trigger #" + args.TriggerId);
            }
        }

        private void UpdateTrigger1Text(bool trigger1Enabled)
        {
        }

        private void UpdateTrigger2Text(bool trigger2Enabled)
        {
        }

        /// <summary>
        /// The new state is the inverse of the model's current one. For example, trigger 1 on
        /// becomes ToggleTrigger1(false).
        /// </summary>
        private void ToggleTrigger1()
        {
            _model.ToggleTrigger1(!_model.IsTrigger1Enabled);
        }

        private void ToggleTrigger2()
        {
            _model.ToggleTrigger2(!_model.IsTrigger2Enabled);
        }
    }
}
