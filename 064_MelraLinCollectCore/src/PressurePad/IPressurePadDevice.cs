using MelraLin.MotionCatalyst.DomainModel.Collect;
using System;
using System.IO;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Default TryStart variants all fall back to Start; implementations may override them to cancel or
/// yield.
/// </summary>
public interface IPressurePadDevice : IHardwareDeviceBuffering<PressurePadIdentifier, PressurePadAddress, IPressureDataBuffer>, IDataDeviceModel
{
    event Action<DefinitionFileInfo>? DefinitionFileChanged;
    event PressurePadErrorEventHandler ErrorChanged;
    event ErrorInstallingDefinitionFileEventHandler ErrorInstallingDefinitionFile;
    event ErrorLoadingDefinitionFileEventHandler ErrorLoadingDefinitionFile;
    event PressurePadStateChangedEventHandler StateChanged;

    HardwareDataMonitor DataMonitor { get; }
    DefinitionFileInfo? DefinitionFile { get; }
    /// <summary>
    /// Observable that prompts while the calibration process is loaded to the pressure pad.
    /// </summary>
    IObservable<InstallDefinitionFileResult> InstallDefinitionFileResultChanged { get; }
    bool IsDefinitionFileLoaded { get; }
    bool IsDefinitionFileSupported { get; }
    PressurePadError LastError { get; }
    /// <summary>
    /// Observable that prompts while the calibration process is loaded to the pressure pad.
    /// </summary>
    IObservable<LoadDefinitionFileResult> LoadDefinitionFileResultChanged { get; }
    PPDeviceState State { get; }
    IPressurePadZeroSetCapture? ZeroSetCapture { get; }

    InstallDefinitionFileResult InstallDefinitionFile(FileInfo definitionFile);

    LoadDefinitionFileResult LoadInstalledDefinitionFile();

    bool UninstallDefinitionFile();

    void StopIfMeasuring();

    /// <summary>
    /// Defaults to false unless an implementation tracks disposal.
    /// </summary>
    bool IsDisposed => false;

    /// <summary>
    /// Start the buffering of data, and returns a disposable that MUST BE called before the next invocation of start
    /// in order to allow canceling of the previous Start.
    /// <para>Important: The disposable does not cancel the streaming! Simply disposing it allows the next call to Start to proceed.</para>
    /// </summary>
    IDisposable TryStart(IPressureDataBuffer buffer)
    {
        return Start(buffer);
    }

    /// <summary>
    /// The default ignores onYielded and never calls it.
    /// </summary>
    IDisposable TryStartYielding(IPressureDataBuffer buffer, Action onYielded)
    {
        return TryStart(buffer);
    }

    IDisposable TryStartForCapture(IPressureDataBuffer buffer)
    {
        return TryStart(buffer);
    }
}
