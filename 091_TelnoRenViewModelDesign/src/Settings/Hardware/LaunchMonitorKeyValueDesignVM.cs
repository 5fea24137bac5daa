/*
 * Pairs a launch monitor setting key with its value; both strings are stored exactly as passed and
 * either may be reassigned later.
 */
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   public class LaunchMonitorKeyValueDesignVM : ILaunchMonitorKeyValue
   {
      public LaunchMonitorKeyValueDesignVM(string key, string value)
      {
         this.Key = key;
         this.Value = value;
      }

      public string Key { get; set; }
      public string Value { get; set; }
   }
}
