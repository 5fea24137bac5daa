using System;

namespace MelraLin.WpfFramework.InteractionEvents
{
  /// <summary>
  /// Information about a "selected" event.
  /// Can be converted into a string for logging
  /// </summary>
  public class SelectedEventArgs
  {
    /// <summary>
    /// Description of all parents. May be used as part of code generation or just for logging/replay
    /// </summary>
    public readonly string ParentsDescription;
    /// <summary>
    /// Same naming rules as ClickedEventArgs.
    /// </summary>
    public readonly string SenderName;
    public readonly string SenderTypeName;
    public readonly string EventName;
    /// <summary>
    /// Time when the selection was captured.
    /// </summary>
    public readonly DateTime Time;

    /// <summary>
    /// The object that was selected
    /// </summary>
    public readonly object SelectedObject;

    /// <summary>
    /// Initialize the args
    /// </summary>
    public SelectedEventArgs(DateTime time, string eventName, string senderName, string senderTypeName, string parentsDescription, object selectedObject)
    {
      // SelectedObject is stored by reference, so logging it later shows its state at that later
      // moment.
      Time = time;
      EventName = eventName;
      SenderName = senderName;
      SenderTypeName = senderTypeName;
      ParentsDescription = parentsDescription;
      SelectedObject = selectedObject;
    }
  }
}
