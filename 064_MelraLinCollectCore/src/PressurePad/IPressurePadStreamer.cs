using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Call Initialize before Start; Start returns the token whose owner closes the stream.
/// </summary>
public interface IPressurePadStreamer : IDisposable
{
    event Action<PPDeviceState> StateChanged;
    event PressurePadDeviceErrorEventHandler Error;

    /// <summary>
    /// A Display name of the device that is hooked via Monitor.
    /// </summary>
    string Name { get; }
    bool IsDefinitionFileLoaded { get; }
    bool IsDefinitionFileSupported { get; }

    /// <summary>
    /// Called to get the raw sensor readingsfrom the device.
    /// </summary>
    IReadOnlyList<RawPressureSample> Read();

    /// <summary>
    /// Loads the definition (calibration) file to the sensor.
    /// </summary>
    /// <param name="calibrationFile">Raw (non-zipped) file</param>
    LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile);

    /// <summary>
    /// Determines whether a mismatch between the new file and the settings on the pressure pad 
    /// control unit would lead to inconsistent data.  For example, for the Opensens combo ctrl unit, 
    /// need to make sure the zero level is the same as the definition file to maintain a consistent 
    /// data stream.
    /// </summary>
    DefinitionFileMismatch? FindDefinitionFileMismatch(FileInfo calibrationFile)
    {
        // The default reports no mismatch, so installs proceed without the zero-level check.
        return null;
    }

    /// <summary>
    /// Indicates a fix-up factor to be applied when reading data.  For example, it is useful when 
    /// debugging to set this to an extreme value to investigate the "garbage" value effects.  Typically
    /// should be set to 1.0 for normal reading.
    /// </summary>
    double MagicalDataValueFactor => 1.0;

    /// <summary>
    /// A display string of the unit of pressure/load data.
    /// </summary>
    string DataUnit => "Unknown";

    /// <summary>
    /// Indicates the zero level method to be applied when zero setting.  Normal is the default, but
    /// some controllers offer a planar which can be more accurate for surface loading scenarios.
    /// </summary>
    ZeroLevelMethod ZeroLevelMethod => ZeroLevelMethod.Normal;

    /// <summary>
    /// The IP address of the device
    /// </summary>
    PressurePadAddress Address { get; }

    /// <summary>
    /// Device display name - as detected on host interface.
    /// </summary>
    PressurePadIdentifier Identifier { get; }

    /// <summary>
    /// Called to put the streamer into hardware acquisition state.
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    /// Must initialize the streamer before connecting.
    /// </summary>
    void Initialize();

    /// <summary>
    /// Begin data acquisition.  The returned IDisposable is a token to indicate who is responsible for 
    /// closing the stream.
    /// </summary>
    /// <returns>stream disposer object</returns>
    IDisposable Start();

    /// <summary>
    /// Unloads the definition file that had previously been loaded on the pressure pad
    /// control unit.  A newly constructed streamer that hasn't loaded a def file yet may
    /// infer that it is already loaded from the settings stored in the control unit due to
    /// a previous load.  Unloading hard-clears the def data bit so that this is not allowed.
    /// </summary>
    void UnloadDefinitionFile();
}
