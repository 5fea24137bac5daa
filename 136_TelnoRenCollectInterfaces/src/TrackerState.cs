/*
 * Mutable holder for a tracker status text, which starts as "N/A".
 */
using TelnoRen.Utilities;

namespace TelnoRen.Collect.Interfaces
{
    public class TrackerState
    {
        public TrackerState()
        {
            StateString = "N/A";
        }

        public string StateString { get; set; }
    }
}
