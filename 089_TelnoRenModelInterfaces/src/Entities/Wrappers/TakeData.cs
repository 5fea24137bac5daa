/*
 * Bundles the sensor data loaded for one take: force plate, pressure pad and motion capture lists,
 * plus optional launch monitor data, all exposed through get-only properties.
 */
using System.Collections.Generic;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace TelnoRen.Model.Interfaces.Entities.Wrappers
{
	public sealed class TakeData
	{
		/// <summary>
		/// A null list argument becomes a new empty list, so the three list properties are never
		/// null after construction. LaunchMonitor keeps whatever was passed, and stays null when
		/// the argument is omitted.
		/// </summary>
		public TakeData(List<ForceDataWithId> forceData, List<PressureDataWithPlateId> pressureData, InMemoryLaunchMonitorData launchMonitor = null, List<MotionCaptureData> motionCaptureData = null)
		{
			this.ForceDataList = forceData ?? new List<ForceDataWithId>();
			this.PressureDataList = pressureData ?? new List<PressureDataWithPlateId>();
			this.LaunchMonitor = launchMonitor;
			this.MotionCaptureDataList = motionCaptureData ?? new List<MotionCaptureData>();
		}

		public List<ForceDataWithId> ForceDataList { get; }
		public List<PressureDataWithPlateId> PressureDataList { get; }
		public InMemoryLaunchMonitorData LaunchMonitor { get; }
		public List<MotionCaptureData> MotionCaptureDataList { get; }
	}
}
