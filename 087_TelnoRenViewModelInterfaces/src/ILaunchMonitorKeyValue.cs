/*
 * Contract for a settable string key and value pair, with no constraint on either string.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILaunchMonitorKeyValue
    {
        string Key { get; set; }
        string Value { get; set; }
    }
}
