using System.Windows;
using System.Windows.Input;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces.DesignTime;
using TelnoRen.ViewModel.Interfaces.Menu.HardwareSettings;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
	/// <summary>
	/// Simulates IDebugViewerVM
	/// </summary>
	/// <remarks>
	/// This class serves as the application's DesignTime implementation of IDebugViewerVM.
	/// <para>This class simulates the various proprties used by the debug viewer.</para>
	/// <para>No command instances are created, and no method definitions are available.</para>
	/// </remarks>
	public class DebugViewerDesignVM : IDebugViewerVM
	{
		/// <summary>
		/// Fills every panel with design instances; FakeHardwareSettings is left null.
		/// </summary>
		public DebugViewerDesignVM()
		{
			PressureData = new DebugPressureDataDesignVM();
			DataBoxCOG = new DataBoxCOGDebugViewDesignVM();
			LightingControl = new LightingControlDebugViewDesignVM();

			// Sample window state: a true flag with the Normal window state.
			WindowState = new WindowStateInfo(true, System.Windows.WindowState.Normal);

            Profiling = new DebugProfilingDesignVM();

			HardwareStatus = new HardwareStatusDebugViewDesignVM();

			CustomHardwareSettings= new CustomHardwareSettingsDebugViewDesignVM();

			// Uses the menu sensor plate settings design model, not the debug one.
			SensorPlate = new SensorPlateSettingsDesignVM();
		}

		public ICommand WindowClosingCommand { get; private set; }

		public DebugPressureDataBaseVM PressureData { get; set; }

		public IDataBoxCOGDebugViewVM DataBoxCOG { get; set; }

		public ILightingControlDebugViewVM LightingControl { get; set; }

		public WindowStateInfo WindowState { get; set; }

        public IFakeHardwareSettingsDebugViewVM FakeHardwareSettings { get; private set; }

		public IHardwareStatusDebugViewVM HardwareStatus { get; private set; }

        public IDebugProfilingVM Profiling { get; set; }

        #region Custom Hardware Settings

        public ICustomHardwareSettingsDebugViewVM CustomHardwareSettings { get; private set; }

        #endregion

        #region Sensor Plate Settings

        public ISensorPlateSettingsVM SensorPlate { get; private set; }
        #endregion
    }
}
