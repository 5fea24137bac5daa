using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.LightingControlSettings;
using TelnoRen.ViewModel;

namespace TelnoRen.ViewModel.Design.LightingControlSettings
{
    /// <summary>
    /// Design-time view model for LightingSemiAutomaticMode
    /// Provides mock data for XAML designer
    /// </summary>
    public class LightingSemiAutomaticModeDesignVM : ILightingSemiAutomaticModeVM, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Never assigned here, so both commands stay null and bound buttons have nothing to run.
        /// </summary>
        public ICommand ToggleTrigger1Command { get; private set; }
        public ICommand ToggleTrigger2Command { get; private set; }
        public bool IsTrigger1Enabled { get; set; }
        public bool IsTrigger2Enabled { get; set; }

        public LightingSemiAutomaticModeDesignVM()
        {
            // Mock data - first trigger enabled, second disabled
            IsTrigger1Enabled = true;
            IsTrigger2Enabled = false;
        }

        public void ResetToDefaults()
        {
            // No-op for design-time
        }

        /// <summary>
        /// Never raised, so changing a trigger flag after construction won't refresh bound
        /// controls.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
