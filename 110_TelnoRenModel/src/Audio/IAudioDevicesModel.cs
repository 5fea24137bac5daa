/*
 * Disposable audio device source offering an observable device list, lookup by id, and an error
 * stream.
 */
using DynamicData;
using MelraLin.Win32.Audio;
using System;

namespace TelnoRen.Model.Audio;

public interface IAudioDevicesModel : IDisposable
{
    IObservable<Exception> Error { get; }

    IObservableList<AudioDevice> AudioDevices { get; }

    AudioDevice GetDevice(string deviceId);
}
