/*
 * Shared base for pressure pad streamers. Subclasses supply the device-specific reading,
 * definition-file and lifecycle members, while this class keeps the device type, current state and
 * last error and raises the StateChanged and Error events. Subclasses report progress by assigning
 * State and report problems by calling FireError.
 */
#region using ...

using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using System;
using System.Collections.Generic;
using System.IO;
using MelraLin.MotionCatalyst.DomainModel.Collect;

#endregion

namespace MelraLin.Collect.Core.PressurePad;

public abstract class PressurePadStreamerBase : IPressurePadStreamer
{
    private PPDeviceState _state;

    protected PressurePadStreamerBase(PressurePadDeviceType type)
    {
        PressurePadDeviceType = type;
    }

    #region IPressurePadStreamer Members

    public abstract bool IsDefinitionFileSupported { get; }
    public abstract IReadOnlyList<RawPressureSample> Read();

    /// <summary>
    /// By default no mismatch is reported; overrides may inspect the file.
    /// </summary>
    public virtual DefinitionFileMismatch? FindDefinitionFileMismatch(FileInfo calibrationFile)
    {
        return null;
    }

    public abstract LoadDefinitionFileResult LoadDefinitionFile(FileInfo calibrationFile);
    public abstract void UnloadDefinitionFile();
    public abstract PressurePadAddress Address { get; protected set; }
    public abstract bool IsInitialized { get; }
    public bool Measuring { get; protected set; }
    public PressurePadError? LastError { get; private set; }

    public abstract void Dispose();

    public abstract void Initialize();

    public abstract IDisposable Start();

    public abstract bool IsDefinitionFileLoaded { get; protected set; }
    public abstract string Name { get; }
    public abstract PressurePadIdentifier Identifier { get; }

    public event Action<PPDeviceState>? StateChanged;

    public event PressurePadDeviceErrorEventHandler? Error;

    public PressurePadDeviceType PressurePadDeviceType { get; }
    /// <summary>
    /// Defaults to 1, and DataUnit defaults to "Unknown", unless a subclass overrides them.
    /// </summary>
    public virtual double MagicalDataValueFactor { get; } = 1;
    public virtual string DataUnit { get; } = "Unknown";

    protected void FireStateChanged(PPDeviceState state)
    {
        StateChanged?.Invoke(state);
    }

    /// <summary>
    /// Logs a warning that names the concrete type, stores the error in LastError and then raises
    /// Error. Any exception thrown while building the error or by a handler is logged and
    /// swallowed, so it never reaches the caller.
    /// </summary>
    protected void FireError(PressurePadErrorType errorType, string message = $@"", Exception? e = null)
    {
        Log.Collect.Warn(e, string.Format("PPDeviceBase.FireError: {3} error [{0}]: {1}.\n{2}", errorType, message, e?.ToString() ?? string.Empty,
            GetType()));
        try
        {
            var error = new PressurePadError(errorType, message, message, e);
            LastError = error;
            Error?.Invoke(this, new PressurePadErrorEventArgs(error));
        }
        catch (Exception x)
        {
            Log.Collect.Error(x, $@"Error firing Error event in {nameof(PressurePadStreamerBase)}");
        }
    }

    public PPDeviceState State
    {
        get => _state;
        // Each assignment raises StateChanged, even when the value equals the current state.
        // Unlike in FireError, handler exceptions here propagate to whoever set State.
        protected set
        {
            _state = value;
            FireStateChanged(value);
        }
    }

    #endregion
}
