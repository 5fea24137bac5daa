/*
 * Presents the two semi-automatic trigger toggles of the lighting model. The enabled states are
 * read straight from the model rather than stored locally. The model's TriggerEnabledChanged event
 * is turned into property-change notifications for the matching trigger. The commands and
 * ResetToDefaults write back only through the model's ToggleTrigger1 and ToggleTrigger2.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using EltaZa.LightingControl;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings.Hardware.Lights;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;

namespace TelnoRen.ViewModel.Settings.Hardware.LightingControl
{
    public sealed class LightingSemiAutomaticModeVM : ViewModelBase, ILightingSemiAutomaticModeVM, INotifyPropertyChanged
    {
        private readonly LightingControlModel _model;

        private DelegateCommand _toggleTrigger1Command;
        private DelegateCommand _toggleTrigger2Command;

        public LightingSemiAutomaticModeVM(LightingControlModel model)
        {
            _model = model ?? throw new ArgumentNullException(nameof(model));

            // Subscribing first and then replaying both triggers' current states makes the
            // bindings pick up initial values through the same handler that later events use.
            model.TriggerEnabledChanged += ModelOnTriggerEnabledChanged;
            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(1, model.IsTrigger1Enabled));
            ModelOnTriggerEnabledChanged(this, new TriggerEnabledChangedEventArgs(2, model.IsTrigger2Enabled));
        }

        public bool IsTrigger1Enabled => _model.IsTrigger1Enabled;

        public bool IsTrigger2Enabled => _model.IsTrigger2Enabled;

        /// <summary>
        /// A freshly constructed LightingControlSettings supplies the default trigger states, which
        /// are pushed to the model rather than to a local copy.
        /// </summary>
        public void ResetToDefaults()
        {
            var defaultSettings = new LightingControlSettings();

            _model.ToggleTrigger1(defaultSettings.SemiAutomaticMode.Trigger1Enabled);
            _model.ToggleTrigger2(defaultSettings.SemiAutomaticMode.Trigger2Enabled);
        }

        public ICommand ToggleTrigger1Command =>
            _toggleTrigger1Command ?? (_toggleTrigger1Command = new DelegateCommand(ToggleTrigger1));

        public ICommand ToggleTrigger2Command =>
            _toggleTrigger2Command ?? (_toggleTrigger2Command = new DelegateCommand(ToggleTrigger2));

        private void ModelOnTriggerEnabledChanged(object sender, TriggerEnabledChangedEventArgs args)
        {
            // Only trigger ids 1 and 2 are mapped. Any other id throws NotSupportedException
            // inside the event handler.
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
                    throw new NotSupportedException($"Unknown trigger #{args.TriggerId}");
            }
        }

        private void UpdateTrigger1Text(bool trigger1Enabled)
        {
        }

        private void UpdateTrigger2Text(bool trigger2Enabled)
        {
        }

        /// <summary>
        /// The new state is the inverse of what the model reports right now, so a repeated click
        /// alternates on and off.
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
