/*
 * Groups one stroke's launch data with three landing records (last measured, flat impact and
 * total), all held as settable interface references.
 */
namespace TelnoRen.Collect.Interfaces
{
    public class StrokeData : IStrokeData
    {
        public ILaunchData LaunchData
        {
            get; 
            set;
        }

        public ILandingData LandingLastMeasured
        {
            get; 
            set; 
        }

        public ILandingData LandingFlatImpact
        {
            get; 
            set;
        }

        public ILandingData LandingTotal
        {
            get; 
            set;
        }
    }
}
