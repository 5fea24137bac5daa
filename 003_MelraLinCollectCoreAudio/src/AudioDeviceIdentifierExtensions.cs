/*
 * Maps an audio device identifier to the matching DirectSound capture device. A DirectSound
 * identifier is parsed straight into a GUID. A CoreAudio endpoint ID is looked up through a
 * temporary enumerator, and a GUID string is read from the endpoint's property store. That GUID is
 * then compared with the driver GUID of each DirectSound capture device, and null means nothing
 * matched.
 */
using MelraLin.Collect.Core.Audio;
using SharpDX.DirectSound;
using Vanara.InteropServices;
using Vanara.PInvoke;

namespace MelraLin.Collect.CoreAudio;

internal static class AudioDeviceIdentifierExtensions
{
    public static DeviceInformation? GetDirectSoundDeviceInformation(this AudioDeviceIdentifier identifier)
    {
        Guid deviceGuid;

        switch (identifier.Type)
        {
            case AudioDeviceTypeEnum.DirectSound: deviceGuid = new Guid(identifier.Identifier); 
                break;
            case AudioDeviceTypeEnum.CoreAudio:
                using (var deviceEnumerator = ComReleaserFactory.Create((Vanara.PInvoke.CoreAudio.IMMDeviceEnumerator)new Vanara.PInvoke.CoreAudio.MMDeviceEnumerator()))
                {
                    var device = (Vanara.PInvoke.CoreAudio.IMMDevice?)deviceEnumerator.Item.GetDevice(identifier.Identifier);
                    var audioEndpointGuidKey = new Vanara.PInvoke.Ole32.PROPERTYKEY(new Guid("1da5d803-d492-4edd-8c23-e0c0ffee7f0e"), 4);
                    // The null-conditional calls let a null device, store or value reach the check
                    // below, so the method returns null instead of throwing there.
                    object? identifierProperty = device?.OpenPropertyStore(STGM.STGM_READ)?.GetValue(audioEndpointGuidKey);

                    if (identifierProperty is null)
                    {
                        return null;
                    }

                    deviceGuid = new Guid((string)identifierProperty);
                    break;
                }

            // Device types other than DirectSound and CoreAudio are rejected.
            default: throw new ArgumentOutOfRangeException();
        }
        
        foreach (var deviceInformation in DirectSoundCapture.GetDevices())
        {
            if (deviceInformation.DriverGuid.Equals(deviceGuid))
            {
                return deviceInformation;
            }
        }
        
        return null;
    }
}
