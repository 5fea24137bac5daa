/*
 * Consent dialog for data sharing. Flags choose which options are shown and IsAccepted holds the
 * choice. ConsentCommand and DeclineCommand sit beside the OnConsent and OnDecline events.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DataSharing;

public interface IDataSharingConsentVM
{
 string ProductName { get; }
 bool IsEnabled { get; }
 bool IsAccepted { get; set; }
 bool ShowNoThankYouOption { get; }
 bool ShowConsentOption { get; }
 bool ShowStopSharingOption { get; }

 ICommand ConsentCommand { get; }
 ICommand DeclineCommand { get; }

 event EventHandler<EventArgs> OnConsent;
 event EventHandler<EventArgs> OnDecline;
}
