using System;
using MelraLin.Collect.Core.Audio;
using MelraLin.Collect.CoreAudio;
using MelraLin.Utils.Extensions;
using Vanara.PInvoke;


namespace MelraLin.Video.DirectShow.Extensions;

public static class AudioDeviceIdentifierExtensions
{
    /// <summary>
    /// Returns the wave-in number whose endpoint id equals the device's Core Audio id, or -1 when
    /// none does. Callers must check for -1.
    /// </summary>
    public static int GetWaveInDeviceId(this AudioDeviceIdentifier id)
    {
        string? coreAudioId = null;
        switch (id.Type)
        {
            case AudioDeviceTypeEnum.Playback:
            {
                /*
                 * DSAudio performs loopback recording from playback; For WaveIn only capture devices can be used, so to
                 * record playback with WaveIn we need to find the Core Audio/WaveIn capture endpoint associated with the
                 * playback device.
                 *
                 * One "alt" way to do this would be to enumerate the device id to friendly name mapping by
                 * MMDevice.ToString()
                 */
                using var device = id.Identifier.GetCoreAudioDeviceForDirectSoundId(NAudio.CoreAudioApi.DataFlow.Capture);
                coreAudioId = device?.ID;
                break;
            }
            case AudioDeviceTypeEnum.Capture:
                coreAudioId = id.Identifier;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(id), id.Type, $"WaveIn cannot record from a {id.Type} audio device");
        }

        // Null here means a playback device with no associated capture endpoint.
        if (coreAudioId == null)
        {
            throw new InvalidOperationException("Unable to find core audio id for device")
                 .AddData(id, nameof(id));
        }
            
        var deviceCount = WinMm.waveInGetNumDevs();
        for (var i = 0; i < deviceCount; i++)
        {
            var findId = AudioDeviceExtensions.GetWaveInEndpointCoreAudioId(devNumber: i);
            // Ordinal, case-sensitive comparison. A wave-in device whose query failed yields an
            // empty string and never matches a non-empty id.
            if (findId == coreAudioId)
            {
                return i;
            }
        }
        return -1;
    }
}
