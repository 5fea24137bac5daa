/*
 * Read-only state of a countdown capture trigger plus the command its button invokes; there are no
 * setters, so a view only reads state and runs the command, and the owner disposes it.
 */
using System;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces;

public interface ICaptureCountdownTriggerVM  : IDisposable
{
    ICommand   CountdownTriggerCommand    { get; }
    bool       ShowCountdownTriggerButton { get; }
    TimeSpan   CountdownTimeLeft          { get; }
    bool       ShowCountdownTimeLeft      { get; }
    bool       CanTrigger                 { get;  }
    string     ButtonText                 { get; }
    bool       IsCountingDown             { get; }
}
