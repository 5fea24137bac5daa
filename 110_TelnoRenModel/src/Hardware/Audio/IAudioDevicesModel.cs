/*
 * An audio device list contract with a default lookup that returns the first current device whose
 * identifier equals the one given, or null.
 */
using TelnoRen.Model.Interfaces;
using MelraLin.Collect.Core.Audio;
using System;
using System.Linq;

namespace TelnoRen.Model.Hardware.Audio
{
    public interface IAudioDevicesModel : IHardwareDevicesModel<IAudioDevice>, IDisposable
    {
        public IAudioDevice? GetDevice(AudioDeviceIdentifier identifier) =>
            this.Devices.Items.FirstOrDefault(v => v.Identifier.Equals(identifier));
    }
}
