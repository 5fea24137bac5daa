/*
 * Holds connection settings for a tracking server with fixed values set in the constructor:
 * options shown, the trigger switch on, a password, a server address and a not-connected label.
 * ConnectivityLabelText is get-only, so it keeps that label for the object's lifetime, and Dispose
 * does nothing.
 */
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware
{
   public sealed class QualisysTrackManagerSettingsDesignVM : IQualisysTrackManagerSettingsVM
   {
      public QualisysTrackManagerSettingsDesignVM()
      {
         this.ShowQualisysTrackManagerOptions = true;
         this.UseQualisysTrackManagerTrigger = true;
         this.Password = "password123";
         this.ServerIP = "127.0.0.1";
         this.ConnectivityLabelText = "(Not connected)";
      }

      public bool ShowQualisysTrackManagerOptions { get; set; }
      public string Password { get; set; }
      public string ServerIP { get; set; }
      public bool UseQualisysTrackManagerTrigger { get; set; }
      public ICommand ConnectCommand { get; private set; }
      public ICommand DiscoverCommand { get; private set; }
      public string ConnectivityLabelText { get; }
      
      public void Dispose()
      {
      }
   }
}
