using DirectShowLib;

namespace TelnoRen.Utilities.Time
{
    /// <summary>
    /// A precision clock that can also hand its underlying reference clock to a filter graph.
    /// </summary>
    public interface IDirectshowClock : IPrecisionClock
    {
        IReferenceClock GetClock();
    }
}
