using System;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IHelpVM : IDisposable
    {
        string ProductVersion { get; }
        string DatabaseVersion { get; }
        string Copyright { get; }

        /// <summary>
        /// Takes a Window as its parameter, so the caller passes the window the command runs from.
        /// </summary>
        ReactiveCommand<Window, Unit> RemoteSupportCommand { get; }
        ICommand OpenHelpCenterCommand { get; }
        ICommand OpenLearningCenterCommand { get; }
        bool IsLearningCenterVisible { get; } // Needed only for specific companies
    }
}
