using System;

namespace MelraLin.WpfFramework.InteractionEvents
{
  /// <summary>
  /// Information about a detected "click" event.
  /// Can be converted into a string for logging
  /// </summary>
  public sealed class ClickedEventArgs
  {
    /// <summary>
    /// Description of all parents. May be used as part of code generation or just for logging/replay
    /// </summary>
    public readonly string ParentsDescription;
    /// <summary>
    /// Element Name, or "&lt;no name&gt;" when it has none.
    /// </summary>
    public readonly string SenderName;
    /// <summary>
    /// Runtime type name without namespace, for example "Button".
    /// </summary>
    public readonly string SenderTypeName;
    /// <summary>
    /// RoutedEvent name, such as "Click".
    /// </summary>
    public readonly string EventName;
    /// <summary>
    /// Local time of capture.
    /// </summary>
    public readonly DateTime Time;

    /// <summary>
    /// Text property of the clicked menu item or button, or empty string
    /// </summary>
    public readonly string ItemText;

    /// <summary>
    /// Initialize the args
    /// </summary>
    public ClickedEventArgs(DateTime time, string eventName, string senderName, string senderTypeName, string itemText, string parentsDescription)
    {
      // ItemText is never empty from the shown handlers; they use "<no content>" or "<no label>"
      // instead.
      Time = time;
      EventName = eventName;
      SenderName = senderName;
      SenderTypeName = senderTypeName;
      ItemText = itemText;
      ParentsDescription = parentsDescription;
    }
  }
}
