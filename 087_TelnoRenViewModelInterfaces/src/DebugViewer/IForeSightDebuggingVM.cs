/*
 * Reactive, logging-enabled, disposable debug view model whose only member is SendTestShotCommand.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IForeSightDebuggingVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IDisposable
{
    ICommand SendTestShotCommand { get; }
}
