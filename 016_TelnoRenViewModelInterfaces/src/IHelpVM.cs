using System.Reactive;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Backs both the help and the about windows, since ShowHelp and ShowAbout each pass one.
/// </summary>
public interface IHelpVM : IDisposable
{
    string ProductVersion { get; }
    
    string DatabaseVersion { get; }
    
    string Copyright { get; }
    
    /// <summary>
    /// Takes the owner window as its parameter, so the caller must supply the window it is run
    /// from.
    /// </summary>
    ReactiveCommand<Window, Unit> RemoteSupportCommand { get; }
    
    ICommand OpenHelpCenterCommand { get; }
    
    ICommand OpenLearningCenterCommand { get; }
    
    /// <summary>
    /// Hides the learning center entry; OpenLearningCenterCommand is then not reachable from the
    /// UI.
    /// </summary>
    bool IsLearningCenterVisible { get; }
}
