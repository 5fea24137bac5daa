/*
 * Captures microphone audio from the DirectSound device that one identifier resolves to, looked up
 * once at construction. Two disposable scopes hold the state: the open scope owns the buffer,
 * timer and buffer size and lasts across captures, while the acquisition scope runs one capture
 * and feeds the callback. Start opens or reopens the device through the synchronizer, replaces any
 * running acquisition, and returns a token that stops capture only while its scope is still
 * current. _syncRoot guards both scope fields.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using Nito.Disposables;
using SharpDX.DirectSound;
using TelnoRen.Utilities.Threads;
using TelnoRen.Utilities.Threads.Synchronizer;
using TelnoRen.Utilities.Time;
using System.Diagnostics.CodeAnalysis;

namespace MelraLin.Collect.CoreAudio;

public sealed class MicCaptureDirectSound : IAudioDeviceStreamer, IDisposable
{
    private static readonly TimeSpan AudioReadBufferPeriod = 100.ms();

    private readonly Synchronizer _synchronizer = new("MicCaptureDirectSound");
    private readonly Lock _syncRoot = new();

    private readonly IPrecisionClockFactory _clockFactory;
    private readonly DeviceInformation _directSoundDeviceInformation;
    private readonly AudioDeviceIdentifier _identifier;
    private MicCaptureDirectSoundAcquisitionScope? _directSoundAcquisitionScope;
    private bool _disposed;
    /// <summary>
    /// This format is used both to open the buffer and for every acquisition scope.
    /// </summary>
    public SampleConfig Config { get; } = new(11025, 1, 16, 32768);
    private MicCaptureDirectSoundOpenScope? _openScope;

    public MicCaptureDirectSound(AudioDeviceIdentifier identifier, IPrecisionClockFactory clockFactory, AudioDeviceAddress address)
    {
        ArgumentNullException.ThrowIfNull(identifier);
        ArgumentNullException.ThrowIfNull(clockFactory);
        _identifier = identifier;
        Identifier = identifier;
        _clockFactory = clockFactory;
        Address = address;

        // Only the two types that GetDirectSoundDeviceInformation can map are accepted. This check
        // runs before that lookup, so any other type fails with ArgumentException.
        if (identifier.Type != AudioDeviceTypeEnum.DirectSound && identifier.Type != AudioDeviceTypeEnum.CoreAudio)
        {
            throw new ArgumentException("Audio device not supported");
        }

        _directSoundDeviceInformation =
            identifier.GetDirectSoundDeviceInformation() ??
            throw new DeviceUnavailableException($"No DirectSound capture device matches {identifier}.")
                .AddData(identifier, nameof(identifier));
    }

    public AudioDeviceAddress Address { get; }
    public AudioDeviceIdentifier Identifier { get; }
    public string Name => _directSoundDeviceInformation.Description;

    public void Dispose()
    {
        // The scopes are disposed under the lock, so no Start or stop can interleave, and the
        // synchronizer is disposed after the lock is released.
        using (_syncRoot.EnterScope())
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _directSoundAcquisitionScope?.Dispose();
            _directSoundAcquisitionScope = null;
            _openScope?.Dispose();
            _openScope = null;
        }

        _synchronizer.Dispose();
    }

    public IDisposable Start(AudioSamplesCallback callback)
    {
        MicCaptureDirectSoundAcquisitionScope? startedScope;
        using (_syncRoot.EnterScope())
        {
            // StartInternal takes _syncRoot again while it is held here, so this relies on the
            // lock allowing re-entry by the same thread. Reading the new scope inside the lock
            // ties the returned token to exactly this capture.
            StartInternal(callback);
            startedScope = _directSoundAcquisitionScope;
        }

        // If a later Start, a Stop or a self-release has already replaced or cleared the scope,
        // disposing this token does nothing.
        return Disposable.Create(() => StopIfCurrent(startedScope));
    }

    /// <summary>
    /// Stops capture only while the given scope is still the running one.
    /// </summary>
    private void StopIfCurrent(MicCaptureDirectSoundAcquisitionScope? scope)
    {
        using (_syncRoot.EnterScope())
        {
            if (scope is not null && ReferenceEquals(_directSoundAcquisitionScope, scope))
            {
                Stop();
            }
        }
    }

    private void StartInternal(AudioSamplesCallback callback)
    {
        ArgumentNullException.ThrowIfNull(callback);

        using (_syncRoot.EnterScope())
        {
            // Open reuses a still-valid open scope or creates a new one, and refuses to run after
            // Dispose. Its exceptions propagate without the warning logged below.
            _synchronizer.Invoke(Open);

            try
            {
                // Any running capture is disposed first, so a second Start replaces the first
                // instead of running alongside it.
                _directSoundAcquisitionScope?.Dispose();

                if (_openScope is null)
                {
                    throw new InvalidOperationException($"Failed to open audio device '{_identifier}'");
                }

                // ReleaseStoppedScope is passed to the scope so that, when the scope ends on its
                // own, the field is cleared only if it still refers to that scope.
                _directSoundAcquisitionScope = new MicCaptureDirectSoundAcquisitionScope(
                    _clockFactory,
                    _openScope.AudioBuffer,
                    _openScope.AudioTimer,
                    _openScope.AudioBufferSize,
                    Config,
                    callback,
                    ReleaseStoppedScope);
            }
            catch (Exception exception)
            {
                Log.Collect.Warn(exception, "Failed to start microphone");
                throw;
            }
        }
    }

    private void ReleaseStoppedScope(MicCaptureDirectSoundAcquisitionScope scope)
    {
        using (_syncRoot.EnterScope())
        {
            if (ReferenceEquals(_directSoundAcquisitionScope, scope))
            {
                _directSoundAcquisitionScope = null;
            }
        }
    }

    /// <summary>
    /// Errors from disposing the scope are logged, not rethrown, so stopping through the token does
    /// not throw from here.
    /// </summary>
    private void Stop()
    {
        using (_syncRoot.EnterScope())
        {
            try
            {
                _directSoundAcquisitionScope?.Dispose();
                _directSoundAcquisitionScope = null;
            }
            catch (Exception exception)
            {
                Log.Collect.Error(exception, "Failed to stop microphone");
            }
        }
    }

    private void Open()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(MicCaptureDirectSound), "Can not create, already disposed");
        }

        if (_openScope is not null)
        {
            try
            {
                // Reading Capturing probes the existing buffer. If the read throws, the device is
                // treated as invalid and the open scope is rebuilt below.
                _ = _openScope.AudioBuffer.Capturing;
            }
            catch
            {
                Log.Collect.Warn($"Audio device '{_identifier}' is no longer valid, recreating");
                _openScope.Dispose();
                _openScope = null;
            }
        }

        if (_openScope is null)
        {
            try
            {
                _openScope = new MicCaptureDirectSoundOpenScope(_directSoundDeviceInformation, Config, AudioReadBufferPeriod);
            }
            catch (Exception exception)
            {
                Log.Collect.Warn(exception, $"Failed to open audio device '{_identifier}'");
                throw;
            }
        }
    }
}
