/*
 * Lets the view forward key presses through HandleKeyDown and wheel input through the MouseWheel
 * command, with HotKeysEnabled as a read-only switch.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHotKeyVM : IReactiveObject, IEnableLogger, IDisposable
    { 
        ICommand MouseWheel { get; }
        bool HotKeysEnabled { get; }
        event Action ShowSwitchStudentOrGroupDropdownEvent;
        void HandleKeyDown(KeyEventArgs e);
        
    }
}
