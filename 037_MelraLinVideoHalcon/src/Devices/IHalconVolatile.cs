/*
 * Lets callers reach the setting HOpenScopeGeniCamTL loads for volatile.
 */
using MelraLin.Video.Halcon.Settings;

namespace MelraLin.Video.Halcon.Devices;

public interface IHalconVolatile
{
    HSetting<string> Volatile { get; }
}
