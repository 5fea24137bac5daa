/*
 * Holds an X and Y bounding interval as four plain doubles.
 */
namespace TelnoRen.Collect.Devices.LaunchMonitor
{
    internal struct FlightRange
    {
        public double MinX;

        public double MaxX;

        public double MinY;

        public double MaxY;
    }
    
}
