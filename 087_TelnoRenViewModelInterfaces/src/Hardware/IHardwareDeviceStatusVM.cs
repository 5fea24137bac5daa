/*
 * Reactive status of one hardware device. State, sampling rate and sample count are preformatted
 * strings, next to an error flag and message.
 */
using System.ComponentModel;
using ReactiveUI;
using Splat;

namespace TelnoRen.ViewModel.Interfaces.Hardware;

public interface IHardwareDeviceStatusVM : IReactiveObject, INotifyPropertyChanged, INotifyPropertyChanging, IEnableLogger
{
    string State { get; }

    string SamplingRate { get; }
    string SamplesReceived { get; }
    bool HasError { get; }
    string ErrorMessage { get; }
}
