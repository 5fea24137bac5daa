/*
 * Checks memory pressure through GC load, Windows low-memory signals and Gen2 collection counts.
 */
namespace TelnoRen.Model.Interfaces;

public interface IMemoryPressureProvider : IDisposable
{
    bool IsGcMemoryLoadHigh();
    double GetGcMemoryLoadRatio();
    bool IsWindowsLowMemorySignaled();
    int GetGen2CollectionsDelta();
}
