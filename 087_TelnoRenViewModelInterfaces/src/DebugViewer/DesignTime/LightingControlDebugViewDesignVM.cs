using System.Windows;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
	public class LightingControlDebugViewDesignVM : ILightingControlDebugViewVM
	{
        public LightingControlDebugViewDesignVM()
        {
            Trigger1StatusText = "Enabled";
            Trigger2StatusText = "Disabled";
            IsConnectedText = "Connected";
            ErrorMessage = "Some error occurred.";
        }
        public string Trigger1StatusText { get; private set; }
        public string Trigger2StatusText { get; private set; }
        public string IsConnectedText { get; private set; }
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// The private setters are never called, so all three commands stay null at design time.
        /// </summary>
        public ICommand LightsOnCommand { get; private set; }
        public ICommand LightsDimCommand { get; private set; }
        public ICommand LightsOffCommand { get; private set; }
        public string LightingStateText { get; private set; }
    }
}
