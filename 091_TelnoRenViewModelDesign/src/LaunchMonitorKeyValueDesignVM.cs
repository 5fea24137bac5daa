/*
 * Design-time launch monitor entry that stores the key and value strings passed in; both can be
 * changed afterwards.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class LaunchMonitorKeyValueDesignVM : ILaunchMonitorKeyValue
    {
        public LaunchMonitorKeyValueDesignVM(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
