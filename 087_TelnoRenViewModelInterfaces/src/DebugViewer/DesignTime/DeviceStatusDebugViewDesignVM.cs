/*
 * Supplies fixed design-time values for the device status debug view. The constructor sets a
 * yellow monitor brush and rates of 11 batches per second, 120 samples per second and 10 samples
 * per batch. It marks the device enabled but not connected, with neither driver nor library
 * installed. Private setters keep these values fixed after construction.
 */
using System.Windows.Media;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer.DesignTime
{
	public class DeviceStatusDebugViewDesignVM : IDeviceStatusDebugViewVM
	{
		public DeviceStatusDebugViewDesignVM()
		{
			DataMonitorColorBrush = new SolidColorBrush(Colors.Yellow);
			AverageBatchesPerSecond = 11;
			AverageSamplesPerSecond = 120;
			AverageSamplesPerBatch = 10;
			IsEnabled = true;
			IsConnected = false;
			IsDriverInstalled = false;
			IsLibraryInstalled = false;
		}
		public Brush DataMonitorColorBrush { get; private set; }
		public uint AverageSamplesPerSecond { get; private set; }
		public uint AverageSamplesPerBatch { get; private set; }
		public uint AverageBatchesPerSecond { get; private set; }
		public bool IsEnabled { get; private set; }
		public bool IsConnected { get; private set; }
		public bool IsDriverInstalled { get; private set; }
		public bool IsLibraryInstalled { get; private set; }
	}
}
