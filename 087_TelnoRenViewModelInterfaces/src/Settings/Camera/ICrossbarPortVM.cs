/*
 * Pairs a settable physical connector name with a settable integer pin index.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Camera
{
    public interface ICrossbarPortVM
    {
        string PhysicalConnector { get; set; }
        int PinIndex { get; set; }
    }
}
