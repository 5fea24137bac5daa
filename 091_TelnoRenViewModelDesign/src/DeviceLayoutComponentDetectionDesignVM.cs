using System.Windows.Input;
using MelraLin.WpfFramework.VM;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
	/// <summary>
	/// Design-time component detection view-model.
	/// </summary>
	public class DeviceLayoutComponentDetectionDesignVM : IDeviceLayoutComponentDetectionVM
	{
		/// <summary>
		/// Detect all the components of the sensor plate layout.
		/// </summary>
		public ICommand DetectComponentsCommand { get; }
		/// <summary>
		/// True if the component has already been detected.
		/// </summary>
		public bool IsComponentsDetected { get; }
		/// <summary>
		/// True when the detection is running.
		/// </summary>
		public bool IsDetectingComponents { get; }

		public DeviceLayoutComponentDetectionDesignVM()
		{
			// A no-op command, so the button shows as usable but nothing happens when clicked.
			DetectComponentsCommand = new DelegateCommand(() => { });

			IsDetectingComponents = false;
			// Shows the finished-detection state and not the running one.
			IsComponentsDetected = true;
		}

		public void Dispose()
		{

		}
	}
}
