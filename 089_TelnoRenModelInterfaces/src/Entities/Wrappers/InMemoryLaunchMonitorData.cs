/*
 * Holds one launch monitor entity in memory together with its ball and club trajectory point
 * lists. The constructor throws ArgumentNullException if any of the three arguments is null.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor;

namespace TelnoRen.Model.Interfaces.Entities.Wrappers
{
	public sealed class InMemoryLaunchMonitorData
	{
		/// <summary>
		/// The setters are public, so the non-null check in the constructor covers only
		/// construction and not later assignments.
		/// </summary>
		public IReadOnlyList<BallTrajectoryPoint> BallTrajectory { get; set; }
		public IReadOnlyList<ClubTrajectoryPoint> ClubTrajectory { get; set; }
		public LaunchMonitorData Entity { get; set; }

		public InMemoryLaunchMonitorData(
			LaunchMonitorData entity,
			IReadOnlyList<BallTrajectoryPoint> ballTrajectory,
			IReadOnlyList<ClubTrajectoryPoint> clubTrajectory
		)
		{
			Entity = entity ?? throw new ArgumentNullException(nameof(entity));
			BallTrajectory = ballTrajectory ?? throw new ArgumentNullException(nameof(ballTrajectory));
			ClubTrajectory = clubTrajectory ?? throw new ArgumentNullException(nameof(clubTrajectory));
		}
	}
}
