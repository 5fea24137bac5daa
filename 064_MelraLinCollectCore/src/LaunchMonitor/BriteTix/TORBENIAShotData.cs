/*
 * Holds one shot's values as public fields: club and ball measurements as floats, the unit system
 * and handedness, and a list of trajectory points. Several distances carry their own unit field,
 * so each must be read with its paired unit.
 */
using System.Collections.Generic;

namespace MelraLin.Collect.Core.LaunchMonitor.BriteTix
{
    /// <summary>
    /// Base data structure for TORBENIA 
    /// </summary>
    public class TORBENIAShotData
    {
        /// <summary>
        /// Shot values reported by the BriteTix simulator for one shot.
        /// </summary>
        public float AngleOfDescent;
        public float BackSpin;
        public float BallSpeed;
        
        /// <summary>
        /// Stored as an int, not a bool.
        /// </summary>
        public int ClubDataIsValid;
        public float ClubFaceLoftAngle;
        public float ClubOpenClosedAngle;
        public string ClubOpenSquareClosed;
        public float ClubPathAngle;
        public string ClubType;
        public float ClubheadSpeed;
        public TORBENIAUnitSystem CurrentUnitSystem;
        public float Dispersion;
        public TORBENIAHandedness Handedness;
        public float LaunchAngle;
        public float MaxShotHeight;
        public float OffLine;
        public TORBENIADistanceUnit OffLineUnit;
        public float SideSpin;
        public float SmashFactor;
        public float SpinAxisAngle;
        public float SpinRate;
        public float ToPin;
        public TORBENIADistanceUnit ToPinUnit;
        public float TotalCarry;
        public float TotalCarryTime;
        public TORBENIADistanceUnit TotalCarryUnit;
        public float TotalDistance;
        public TORBENIADistanceUnit TotalDistanceUnit;
        public float TotalRoll;
        public TORBENIADistanceUnit TotalRollUnit;
        /// <summary>
        /// Not initialized here, so it is null until assigned.
        /// </summary>
        public List<BallPosition> Trajectory;
    }
}
