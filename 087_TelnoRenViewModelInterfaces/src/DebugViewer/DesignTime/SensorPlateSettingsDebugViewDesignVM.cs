/*
 * Empty design-time implementation of ISensorPlateSettingsDebugVM whose constructor sets no state.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
	public class SensorPlateSettingsDebugViewDesignVM : ISensorPlateSettingsDebugVM
	{
	    public SensorPlateSettingsDebugViewDesignVM()
	    {
	    }
	}
}
