namespace TelnoRen.Model.Interfaces.DataSharing;

/// <summary>
/// Tell the main window layer to open the data sharing consent dialog (component approval state = Inquire).
/// </summary>
public sealed record DataSharingConsentDialogMessage;
