/*
 * Contract for a crossbar port entry that pairs a physical connector name with a pin index, both
 * settable.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICrossbarPortVM
    {
        string PhysicalConnector { get; set; }
        int PinIndex { get; set; }
    }
}
