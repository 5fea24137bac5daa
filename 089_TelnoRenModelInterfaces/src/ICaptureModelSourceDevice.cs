/*
 * Capture source backed by a device that raises property-change notifications and reports whether
 * it is connected.
 */
using MelraLin.Video.Core;
using System.ComponentModel;

namespace TelnoRen.Model.Interfaces
{
    public interface ICaptureModelSourceDevice : ICaptureModelSource, INotifyPropertyChanged
    {
        bool IsConnected { get; }
    }
}
