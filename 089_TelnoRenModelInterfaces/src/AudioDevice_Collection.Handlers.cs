/*
 * Signature for events reporting an audio device model swap, passing the old model first and then
 * the new one.
 */
using TelnoRen.Collect.Interfaces;

namespace TelnoRen.Model.Interfaces
{
    public delegate void AudioDeviceHandler(IAudioDeviceModel oldModel, IAudioDeviceModel newDevice);
}
