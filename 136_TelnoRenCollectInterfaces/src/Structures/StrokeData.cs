/*
 * Mutable aggregate of one stroke: its launch data, three landing results, and lists of ball and
 * club trajectory points, all typed by interface so any implementation fits.
 */
using System.Collections.Generic;
using TelnoRen.Common.Interfaces;

namespace TelnoRen.Collect.Interfaces.Structures
{
    public class StrokeData : IStrokeData
    {
        public ILaunchData LaunchData { get; set; }

        public ILandingData LandingLastMeasured { get; set; }

        public ILandingData LandingFlatImpact { get; set; }

        public ILandingData LandingTotal { get; set; }

        public IList<IBallTrajectoryPoint> BallTrajectoryPoints { get; set; }

        public IList<IClubTrajectoryPoint> ClubTrajectoryPoints { get; set; }
    }
}
