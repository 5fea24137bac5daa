namespace TelnoRen.Present.Common
{
  /// <summary>
  /// Base window of the older GUI's dialogs (160 XAML: clr-namespace:TelnoRen.Present.Common;assembly=TelnoRen.Present.Common).
  /// The dialog behaviour (drag move, Enter/Escape/Alt+F4 handling) is 163's TelnoRen.Present.MyDialogs.DialogWindow.
  /// </summary>
  public class DialogWindow : TelnoRen.Present.MyDialogs.DialogWindow
  {
  }
}
