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

    // Names the 071 view models use (aliases; ToString may print them). None: no buttons asked for, the plain OK box
    // (0, so 'None | OkCancel' is OkCancel); YesYesNoNoNo: three buttons with custom texts answered Yes/No/Cancel.
    OkCancel = OKCancel,
    None = OK,
    YesYesNoNoNo = YesNoCancel,
}
