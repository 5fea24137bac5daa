/*
 * Holds snapshots of the elements involved in a keyboard focus change. ElementInfo records an
 * element's name, runtime type name, parent description and, when available, the element itself.
 * KeyboardFocusChangedEventArgs pairs the new and old snapshots with the routed event's name and
 * the time it fired.
 */
using System;
using System.Windows;

namespace MelraLin.WpfFramework.InteractionEvents
{
  public sealed class ElementInfo
  {
    /// <summary>
    /// Description of all parents. May be used as part of code generation or just for logging/replay
    /// </summary>
    public readonly string ParentsDescription;
    public readonly string Name;
    public readonly string Type;

    /// <summary>
    /// Null when no element was involved, or when the element is not an IFrameworkInputElement.
    /// </summary>
    public readonly IFrameworkInputElement? Element;

    /// <summary>
    /// Initialize the args
    /// </summary>
    public ElementInfo(string name, string parentsDescription, string type, IFrameworkInputElement? element)
    {
      Name = name;
      ParentsDescription = parentsDescription;
      Type = type;
      Element = element;
    }

    public override string ToString()
    {
      // For example, "MainWindow", "OkButton" and "Button" give "MainWindow.OkButton(Button)". The
      // "(no element)" placeholder gives ".(no element)()".
      return $"{ParentsDescription}.{Name}({Type})";
    }
  }

  public sealed class KeyboardFocusChangedEventArgs
  {
    public readonly DateTime Time;
    public readonly string EventName;
    public readonly ElementInfo NewFocusElement;
    public readonly ElementInfo OldFocusElement;

    public KeyboardFocusChangedEventArgs(string eventName, ElementInfo newFocusElement, ElementInfo oldFocusElement, DateTime time)
    {
      EventName = eventName;
      OldFocusElement = oldFocusElement;
      NewFocusElement = newFocusElement;
      Time = time;
    }
  }
}
