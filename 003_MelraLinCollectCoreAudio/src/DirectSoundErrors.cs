/*
 * Holds two DirectSound HRESULTs that IsDeviceGone treats as meaning the capture device has gone
 * away.
 */
namespace MelraLin.Collect.CoreAudio;

internal static class DirectSoundErrors
{
    public const int NoDriver = unchecked((int)0x8878_0078);
    public const int BufferLost = unchecked((int)0x8878_0096);

    public static bool IsDeviceGone(int hresult) => hresult == NoDriver || hresult == BufferLost;
}
