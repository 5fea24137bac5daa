/*
 * Builds audio devices on request: each identifier becomes a new MelraLin AudioDevice that shares
 * the one connectivity model given at construction.
 */
using System;
using TelnoRen.Model.Interfaces;
using MelraLin.Collect.Core.Audio;

namespace TelnoRen.Model.Hardware.Audio
{
    public sealed class AudioDeviceFactory(IAudioDeviceConnectivityModel deviceConnectivityModel) : IHardwareDeviceFactory<AudioDeviceIdentifier, IAudioDevice>
    {
        /// <summary>
        /// A null model is rejected here, so Create never passes one on.
        /// </summary>
        private readonly IAudioDeviceConnectivityModel _deviceConnectivityModel = deviceConnectivityModel ?? throw new ArgumentNullException(nameof(deviceConnectivityModel));

        public IAudioDevice Create(AudioDeviceIdentifier id)
        {
            return new global::MelraLin.Collect.Audio.AudioDevice(id, _deviceConnectivityModel);
        }
    }
}
