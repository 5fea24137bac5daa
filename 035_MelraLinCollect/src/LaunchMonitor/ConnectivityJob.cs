/*
 * Quartz job that reads a launch monitor device from its job data map and tries to connect it when
 * it is disconnected or is of the FlightModelAx type. It then writes the resulting connection
 * state back into the map. The attributes keep that value for the next run and stop runs from
 * overlapping.
 */
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor;
using Quartz;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.LaunchMonitor
{
	[PersistJobDataAfterExecution]
	[DisallowConcurrentExecution]
	public class ConnectivityJob : IJob
	{
		public const string DeviceDatamapValue = "Device";
		public const string IsDeviceConnectedDatamapValue = "IsDeviceConnected";

		public async Task Execute(IJobExecutionContext context)
		{
			var dataMap = context.JobDetail.JobDataMap;
			var value = dataMap[DeviceDatamapValue];
			var device = value as ILaunchMonitorDevice;
			// A missing entry, or one that is not a launch monitor device, ends the run without
			// touching the stored connection state.
			if (device == null)
			{
				Log.Collect.Debug("Launch Monitor Device is null");
				return;
			}
			if (!device.IsDeviceConnected || device.LaunchMonitorType == LaunchMonitorType.FlightModelAx)
			{
				await device.TryConnectAsync();
			}
			dataMap[IsDeviceConnectedDatamapValue] = device.IsDeviceConnected;
		}
	}
}
