/*
 * Offers the launch monitor receiver interface without hardware: connection, arming and disposal
 * do nothing. SendShot reads a LastShot.csv from a folder relative to the working directory and
 * raises Tracking, then a StrokeData built from the file data alone, then TrackComplete.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MotionCatalyst.Logging;
using System;
using System.IO;
using MelraLin.DomainModel.Collect.LaunchMonitor;

namespace MelraLin.Collect.ForesightGC2.Sim
{
	public sealed class TestReceiver : ILaunchMonitorReceiver
	{
		/// <summary>
		/// Static, so all TestReceiver instances share the last stroke data any of them produced.
		/// </summary>
		private static StrokeData _strokeData;

		public TestReceiver(LaunchMonitorIdentifier identifier, LaunchMonitorAddress address,
			LaunchMonitorMetadata metadata)
		{
			Identifier = identifier;
			Address = address;
			Metadata = metadata;
		}

		public event Action OnLaunchData;
		public event Action<string> OnRawDataReceived;
		public event Action OnSensorStateChanged;
		public event Action OnStrokeConditionsChanged;

		public event Action OnStrokeData;
		public event Action OnTrackerStateChanged;

		/// <summary>
		/// The relative path resolves against the process's current directory when the type is
		/// first used.
		/// </summary>
		public static DirectoryInfo RepoTestResourcesFolder { get; } =
			new DirectoryInfo(@"..\..\..\testdata\Fake LaunchMonitor Data\Foresight");

		public static string TestShotFilePath { get; } = Path.Combine(RepoTestResourcesFolder.FullName, "LastShot.csv");

		public LaunchMonitorAddress Address { get; }
		public LaunchMonitorMetadata Metadata { get; }

		public void Arm()
		{
		}

		public void Disarm()
		{
		}

		public LaunchMonitorIdentifier Identifier { get; }
		public LaunchData LaunchData { get; set; }
		public SensorState SensorState { get; set; }
		public StrokeConditions StrokeConditions { get; set; }

		public StrokeData StrokeData
		{
			get { return _strokeData; }
			private set
			{
				// Unlike Receiver, every assignment raises OnStrokeData, even of the same object.
				_strokeData = value;
				OnStrokeData?.Invoke();
			}
		}

		public TrackerState TrackerState { get; set; }

		public void Connect()
		{
		}

		public void Disconnect()
		{
		}

		public event Action<DisconnectReasonEnum> Disconnected;

		public void Dispose()
		{
		}


		/// <summary>
		/// A failed read returns without any events, and exceptions are logged and not rethrown.
		/// TrackerState is a plain auto property, so OnTrackerStateChanged is raised by hand after
		/// each assignment. The stroke is built with shot ID 1 and no shot, spin or trajectory
		/// data, only the file row.
		/// </summary>
		public void SendShot()
		{
			try
			{
				var fileDataHelper = new ForeSightSimDataHelper();
				if (!fileDataHelper.TryReadLastSimulatorFileShotData(new FileInfo(TestShotFilePath),
					2, out var lastData))
				{
					return;
				}

				TrackerState = new TrackerState("Tracking");
				OnTrackerStateChanged?.Invoke();
				StrokeData = ForesightDataHelper.GetStrokeData(1, null, null, null, null, lastData);
				TrackerState = new TrackerState("TrackComplete");
				OnTrackerStateChanged?.Invoke();
			}
			catch (Exception e)
			{
				Log.Collect.Error(e, "Exception occurred.");
			}
		}
	}
}
