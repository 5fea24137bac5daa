/*
 * Immutable record of a window's Loaded event. It holds the window's name, type name and title,
 * the routed event's name, and the local time it fired, all set once by the constructor.
 */
using System;

namespace MelraLin.WpfFramework.InteractionEvents
{
  public sealed class LoadedEventArgs
  {
    public readonly string SenderName;
    public readonly string SenderTypeName;
    public readonly string EventName;
    public readonly DateTime Time;

    /// <summary>
    /// Title of window
    /// </summary>
    public readonly string Title;


    /// <summary>
    /// Initialize the args
    /// </summary>
    public LoadedEventArgs(DateTime time, string eventName, string senderName, string senderTypeName, string title)
    {
      Time = time;
      EventName = eventName;
      SenderName = senderName;
      SenderTypeName = senderTypeName;
      Title = title;
    }
  }
}
