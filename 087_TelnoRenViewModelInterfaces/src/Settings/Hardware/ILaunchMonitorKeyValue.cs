/*
 * Holds one settable string key with its settable string value.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface ILaunchMonitorKeyValue
    {
        string Key { get; set; }
        string Value { get; set; }
    }
}
