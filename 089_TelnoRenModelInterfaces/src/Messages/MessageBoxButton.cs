namespace TelnoRen.Model.Interfaces.Messages;

/// <summary>
/// Specifies the buttons that are displayed on a message box.
/// </summary>
public enum MessageBoxButton
{
    /// <summary>The message box displays an OK button.</summary>
    OK,
    /// <summary>The message box displays OK and Cancel buttons.</summary>
    OKCancel,
    /// <summary>The message box displays Yes, No, and Cancel buttons.</summary>
    YesNoCancel = 3,
    /// <summary>The message box displays Yes and No buttons.</summary>
    YesNo,
}
