/*
 * Read-only view of launch-monitor series. Each property is a list of time samples for club-head
 * position, velocity, acceleration or jerk.
 */
using MelraLin.Utils.Types;
using System.Collections.Generic;

namespace TelnoRen.Model.Interfaces.Analysis
{
    public interface ILaunchMonitorView
    {
        /// <summary>
        /// Each getter returns a mutable List, so a caller can alter the series it receives.
        /// </summary>
        List<TimeSample<double>> AccelerationOfSensedClubHeadVelocity { get; }
        List<TimeSample<Vector3>> ClubHeadAcceleration { get; }
        List<TimeSample<Vector3>> ClubHeadJerk { get; }
        List<TimeSample<Vector3>> ClubHeadVelocity { get; }
        List<TimeSample<Vector3>> SensedClubHeadPosition { get; }
        List<TimeSample<double>> SensedClubHeadVelocity { get; }
    }
}
