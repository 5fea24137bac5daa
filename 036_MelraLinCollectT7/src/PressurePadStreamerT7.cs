/*
 * Streams frames from one T7 pressure pad. Initialize enumerates the attached devices, opens each
 * one, and keeps a T7DeviceConnection for the device whose identifier matches. Start then drives a
 * multimedia timer whose ticks run InternalRead at the configured sample rate. Each tick scans the
 * device, stamps the frame with a clock created at Start, and appends a pooled RawPressureSample
 * to a bounded queue that Read drains. _syncRoot serializes initialization, start, stop, disposal
 * and scans, while the queue has its own lock so draining never waits on a scan. Calls must go
 * Initialize, then Start.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Win32.Time;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.T7;

public sealed class PressurePadStreamerT7 : PressurePadStreamerBase
{
   /// <summary>
   /// Queue bound: once more than this many frames are waiting, each tick drops the oldest before
   /// adding one, so an undrained queue settles at 1001 frames.
   /// </summary>
   private const long MaxQueueCount = 1000;
   private const string BodiTrakVector2ModelSerial = "BT2-1632-500-000500-V";
   private readonly Lock _syncRoot = new();
   private readonly PressurePadDeviceSettings _pressurePadSettings;
   private readonly IPrecisionClockFactory _clockFactory;
   private bool _initialized;
   /// <summary>
   /// Held per instance so the SDK stays initialized while any streamer exists: the first scope
   /// created initializes it, and the last one disposed uninitializes it.
   /// </summary>
   private readonly SdkInitializeScope _sdkInitializeScope;
   private readonly Queue<RawPressureSample> _samples = new();
   private T7DeviceConnection? _t7DeviceConnection;
   private readonly DisposableGroup _subs = new();
   private readonly PrecisionTimerMultimedia _timer;
   private IPrecisionClock? _clock;
   private bool _isDisposed;

   public PressurePadStreamerT7(PressurePadIdentifier deviceId, PressurePadDeviceSettings pressurePadSettings, IPrecisionClockFactory clockFactory)
      : base(TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.T7)
   {
      Identifier = deviceId;
      _sdkInitializeScope = new SdkInitializeScope();
      _timer = new PrecisionTimerMultimedia();
      _pressurePadSettings = pressurePadSettings ?? throw new ArgumentNullException(nameof(pressurePadSettings));
      _clockFactory = clockFactory ?? throw new ArgumentNullException(nameof(clockFactory));
   }

   public override void Dispose()
   {
      if (_isDisposed) return;
      try
      {
         // Stop runs first so the timer no longer calls InternalRead while the connection, clock
         // and SDK scope below are disposed.
         Stop();
         lock (_syncRoot)
         {
            _subs.Dispose();
            _t7DeviceConnection?.Dispose();
            _timer.Dispose();
            _clock?.Dispose();
            _sdkInitializeScope.Dispose();
         }
         _initialized = false;
      }
      finally
      {
         // Set in finally so that a throw partway through disposal still marks the instance
         // disposed and makes later calls return at once.
         _isDisposed = true;
      }
   }

   #region PressurePad members

   public override PressurePadAddress Address { get; protected set; }
   public override bool IsDefinitionFileLoaded { get; protected set; }
   public override bool IsDefinitionFileSupported => false;
   public override bool IsInitialized => _initialized;
   public override string Name => "F7";

   public override unsafe void Initialize()
   {
      if (_initialized) return;

      lock (_syncRoot)
      {
         try
         {
            State = PPDeviceState.Initializing;

            try
            {
               using var t7Devices = new FSA.FSAT7List();
               foreach (var fsaT7Id in t7Devices.Devices)
               {
                  // The loop-scoped owner is disposed at the end of each iteration, and a matching
                  // connection stays held through Share() by the T7DeviceConnection.
                  using var connection = new FSA.Connection(fsaT7Id, false).Own();
                  if (connection.Value.IsInvalid)
                  {
                     // An invalid connection ends the whole search and leaves _initialized false,
                     // even if a later device would have matched.
                     FireError(PressurePadErrorType.CouldNotConnect, "Could not connect to device.");
                     return;
                  }
                  var deviceId = HardwareSystemConnectivityServiceBodiTrak.ToIdentifier(connection.Value);
                  if (deviceId.Equals(Identifier))
                     _t7DeviceConnection = new T7DeviceConnection(connection.Share());
               }
               // No enumerated device matched Identifier, so initialization stays incomplete and
               // State is not moved to Idle.
               if (_t7DeviceConnection == null)
               {
                  FireError(PressurePadErrorType.CouldNotConnect, "Could not find device.");
                  return;
               }
            }
            catch (Exception ex)
            {
               FireError(PressurePadErrorType.ConfigurationFailed, "Device was not properly configured. Can't start measurement.", ex);
               return;
            }

            // Reached only when a matching device was found and its connection was set up; a
            // NotSupportedException from unit validation lands in the catch above instead.
            _initialized = true;
            State = PPDeviceState.Idle;
         }
         catch (Exception e)
         {
            Log.Collect.Error(e);
            FireError(PressurePadErrorType.ConfigurationFailed, "An error occurred while initializing.", e);
         }
      }
   }

   public override LoadDefinitionFileResult LoadDefinitionFile(System.IO.FileInfo calibrationFile) =>
      LoadDefinitionFileResult.NotSupported;

   public override IReadOnlyList<RawPressureSample> Read()
   {
      lock (_samples)
      {
         var r = _samples.ToArray();
         _samples.Clear();
         // Frames from devices whose identifier starts with BodiTrakVector2ModelSerial are flipped
         // vertically here, at drain time, not when they are queued.
         if (Identifier.Identifier.StartsWith(BodiTrakVector2ModelSerial, StringComparison.Ordinal))
            foreach (var rawPressureSample in r)
               rawPressureSample.Data.VerticalFlip();
         return r;
      }
   }

   public override IDisposable Start()
   {
      if (!_initialized) throw new InvalidOperationException("Call Initialize() successfully first.");
      if (Measuring) throw new InvalidOperationException("Already started");


      lock (_syncRoot)
      {
         try
         {
            // The timer period is the reciprocal of the configured rate; for example, a SampleRate
            // of 50 gives 20 ms between ticks.
            var period = TimeSpan.FromSeconds(1.0 / _pressurePadSettings.SampleRate);
            // A fresh clock per start supplies the timestamps InternalRead attaches to frames, and
            // Stop disposes it again.
            _clock = _clockFactory.CreateClock(true);
            _timer.Period = period;
            _timer.Tick += InternalRead;
            _timer.Start();
            Measuring = true;
            State = PPDeviceState.Measuring;

            // Disposing the returned handle calls Stop, which returns immediately if streaming has
            // already stopped.
            return Disposable.Create(Stop);
         }
         catch (Exception e)
         {
            FireError(PressurePadErrorType.ErrorReadingData, "Error starting measurement.", e);
            State = PPDeviceState.Error;
            throw;
         }
      }
   }

   private void Stop()
   {
      if (!_initialized) return;
      if (!Measuring) return;

      lock (_syncRoot)
      {
         try
         {
            // Unsubscribing before stopping keeps exactly one InternalRead handler across repeated
            // Start and Stop cycles.
            _timer.Tick -= InternalRead;
            _timer.Stop();

            _clock?.Dispose();
            _clock = null;
            Measuring = false;
            State = PPDeviceState.Idle;
         }
         catch (Exception e)
         {
            FireError(PressurePadErrorType.ErrorReadingData, "Error stopping measurement.", e);
            State = PPDeviceState.Error;
         }
      }
   }

   public override void UnloadDefinitionFile()
   {
   }

   private void InternalRead()
   {
      // A tick that cannot get the lock within 50 ms is skipped rather than waiting, so a slow
      // Stop or Dispose drops frames instead of stacking ticks.
      if (!_syncRoot.TryEnter(50.ms()))
         return;
      try
      {
         if (_clock == null)
            return;
         // The timestamp is taken before the scan, so it marks when the device read began.
         var time = _clock.GetTimeSpan();
         if (_t7DeviceConnection == null)
            return;
         var readValues = _t7DeviceConnection.Read();
         if (readValues == null) return;
         lock (_samples)
         {
            if (_samples.Count > MaxQueueCount)
            {
               // The evicted frame goes back to the pool before it leaves the queue, so its buffer
               // can be reused by a later Get.
               RawPressureSamplePool.Return(_samples.Peek());
               _samples.Dequeue();
            }

            var columns = readValues.GetLength(0);
            var rows = readValues.GetLength(1);

            // Frames are rented from RawPressureSamplePool; frames drained by Read pass to its
            // caller.
            var rawPressureSample = RawPressureSamplePool.Get(columns, rows, _t7DeviceConnection.PressureSampleUnit, 1, time);
            var values = rawPressureSample.Data;
            // Copies element by element in the [column, row] layout that T7DeviceConnection.Read
            // produces.
            for (var column = 0; column < columns; column++)
            for (var row = 0; row < rows; row++)
               values[column, row] = readValues[column, row];
            _samples.Enqueue(rawPressureSample);
         }
      }
      finally
      {
         _syncRoot.Exit();
      }
   }

   #endregion

   #region Properties

   public override PressurePadIdentifier Identifier { get; }

   #endregion
}
