/*
 * Holds one key and value text pair for a launch monitor data box; both strings stay settable
 * after construction.
 */
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis.DataBoxVMs
{
    public class LaunchMonitorKeyValueVM : ILaunchMonitorKeyValue
    {
        public LaunchMonitorKeyValueVM(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
