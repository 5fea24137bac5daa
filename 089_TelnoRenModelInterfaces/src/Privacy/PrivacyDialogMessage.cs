namespace TelnoRen.Model.Interfaces.Privacy;

/// <summary>
/// Generic message that signals to show the <c>PrivacyDialog</c> with the
/// standard Privacy Policy. Zero-payload record.
/// </summary>
public sealed record PrivacyDialogMessage;
