/*
 * Reactive, logging-enabled, disposable debug view model with four commands: upload a sample file,
 * trigger a fake shot, arm and disarm.
 */
using ReactiveUI;
using System.ComponentModel;
using Splat;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IGaldaRioDebuggingVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger, IDisposable
{
    ICommand UploadSampleFile { get; }
    ICommand TriggerFakeShot { get; }
    ICommand Arm { get; }
    ICommand Disarm { get; }
}
