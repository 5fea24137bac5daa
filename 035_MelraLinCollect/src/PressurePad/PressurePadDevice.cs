/*
 * Manages one pressure pad: it wraps a streamer from the connectivity model, shares it among data
 * consumers one at a time, and keeps the pad's definition (calibration) file and zero-set
 * baseline. A consumer gets the device through TryStartCore, which opens the streamer once, builds
 * an acquisition scope and returns a handle; disposing the handle releases the device only if that
 * scope still holds it. Definition files are copied into a per-serial location by
 * InstallDefinitionFile and then handed to the streamer by LoadInstalledDefinitionFile, and both
 * outcomes are published on replaying subjects and events. Acquisition state is guarded by
 * _syncRoot, and Dispose sets _isDisposing first so that loads and result publishing already in
 * progress stop early.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using TelnoRen.Collect.HardwareVersions;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.SensorPlate;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Utilities;
using DeviceType = MelraLin.Collect.Core.DeviceType;
using CalibrationCouldNotStartException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationCouldNotStartException;

namespace MelraLin.Collect.PressurePad
{
    [DebuggerDisplay("PressurePadDevice {Identifier} {Address}")]
    public sealed class PressurePadDevice : ReactiveObject, IPressurePadDevice
    {
        public event Action<DefinitionFileInfo> DefinitionFileChanged;
        public event PressurePadErrorEventHandler ErrorChanged;
        public event ErrorInstallingDefinitionFileEventHandler ErrorInstallingDefinitionFile;
        public event ErrorLoadingDefinitionFileEventHandler ErrorLoadingDefinitionFile;
        public event PressurePadStateChangedEventHandler StateChanged;
        private readonly IApplicationPaths _applicationPaths;
        private readonly PressurePadDeviceSettings _ppSettings;
        /// <summary>
        /// The consumer that currently holds the device; a non-null value means the device is
        /// taken, and it is only replaced under _syncRoot.
        /// </summary>
        private PressurePadDeviceAcquisitionScope _acquisitionScope;
        /// <summary>
        /// Callback of the current holder, set only through TryStartYielding; a non-null value
        /// marks that holder as willing to give the device up to a capture.
        /// </summary>
        private Action _onAcquisitionYielded;
        private readonly IPressurePadStreamer _streamer;

        /// <summary>
        /// Owns the zero-set baseline for this device; the single mutation authority for zero-set state.
        /// </summary>
        private readonly PressurePadZeroSetManager _zeroSetManager;

        private IPressurePadStreamer Streamer => _streamer;
        private DefinitionFileInfo _definitionFile;
        /// <summary>
        /// The behavior subject replays the latest install outcome to each new subscriber, starting
        /// from Uninitialized before any install is attempted.
        /// </summary>
        private readonly BehaviorSubject<InstallDefinitionFileResult> _installDefinitionFileResultSubject =
            new BehaviorSubject<InstallDefinitionFileResult>(new InstallDefinitionFileResult(InstallDefinitionFileResultType.Uninitialized, null, null));
        /// <summary>
        /// Replays the latest load outcome to new subscribers; until the first load it holds the
        /// enum's default value.
        /// </summary>
        private readonly BehaviorSubject<LoadDefinitionFileResult> _loadDefinitionFileResultChanged = new BehaviorSubject<LoadDefinitionFileResult>(default(LoadDefinitionFileResult));
        private volatile bool _isDisposed;
        private volatile bool _isDisposing;
        private PressurePadError _lastError;

        /// <summary>
        /// Holds the streamer open for all acquisition scopes; created lazily in TryStartCore and
        /// disposed in StopCore.
        /// </summary>
        private readonly DisposableGroup _subs = new DisposableGroup();
        /// <summary>
        /// Guards _acquisitionScope, _openScope, _onAcquisitionYielded and the dispose sequence.
        /// </summary>
        private readonly Lock _syncRoot = new Lock();
        private PressurePadOpenScope _openScope;
        private PPDeviceState _state;
        /// <summary>
        /// Mirrors the setting only so RaiseAndSetIfChanged has a field to compare against; the
        /// setting itself stays the source of truth.
        /// </summary>
        private bool _isEnabled;

        public PressurePadDevice(PressurePadIdentifier identifier, IPressureDeviceConnectivityModel connectivityModel, HardwareSettings hardwareSettings, IApplicationPaths applicationPaths)
        {
            ArgumentNullException.ThrowIfNull(connectivityModel);
            ArgumentNullException.ThrowIfNull(hardwareSettings);
            _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
            Identifier = identifier;
            _ppSettings = hardwareSettings.GetOrCreatePressurePadSettings(identifier);
            var deviceSettings = _ppSettings;
            // Subscribing and then calling the handler once syncs IsEnabled with the stored
            // setting right away, not only on the next change.
            if (deviceSettings != null)
            {
                deviceSettings.EnabledChanged += SettingsEnabledChanged;
                SettingsEnabledChanged(deviceSettings.IsEnabled);
            }

            // Registered before the streamer exists, so the catch below must unregister it when no
            // streamer can be created.
            Messenger.Default.Register<LoadPressurePadCalibrationFileMessage>(this, OnLoadCalibrationFile);

            DataMonitor = new HardwareDataMonitor($"PP {identifier}");

            IPressurePadStreamer streamer;
            try
            {
                streamer = connectivityModel.TryCreateStreamer(Identifier);
                if (streamer == null)
                {
                    throw new DeviceUnavailableException($"No streamer could be created for {identifier}.");
                }
            }
            catch
            {
                // Undoes both subscriptions made above, so an instance whose construction failed
                // is not kept alive by the settings object or the messenger.
                _ppSettings.EnabledChanged -= SettingsEnabledChanged;
                Messenger.Default.Unregister<LoadPressurePadCalibrationFileMessage>(this);
                throw;
            }

            streamer.StateChanged += Device_StateChanged;
            streamer.Error += DeviceOnError;
            Log.Collect.Debug($"Created streamer for device, id: {streamer.Identifier} address: '{streamer.Address}'.");

            _streamer = streamer;
            var zeroSetConfig = _ppSettings.GetCustomFilterSettings().ZeroSetFilter;
            // Created only after _streamer is set, because the manager is handed the streamer.
            _zeroSetManager = new PressurePadZeroSetManager(identifier, _streamer, applicationPaths, zeroSetConfig);
            _zeroSetManager.ZeroSetBaselineStateChanged += OnZeroSetBaselineStateChanged;
            // The lambda reads the filter settings each time a calibration task is built, not once
            // here, and turns any failure into CalibrationCouldNotStartException tagged with the
            // identifier.
            CalibrationTaskFactory = new DeviceCalibrationTaskFactoryPressurePad(
                this,
                () =>
                {
                    try
                    {
                        var filterConfig = _ppSettings.GetCustomFilterSettings();
                        return new PressurePadZeroSetHelper(this, filterConfig.ZeroSetFilter);
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Error(ex, $"Could not create zero set helper for pressure pad {Identifier}");
                        throw new CalibrationCouldNotStartException("Could not start calibration for pressure pad", ex).AddData(Identifier);
                    }
                },
                _applicationPaths);

            // Restores any baseline saved earlier, so CalibrationIsCleared can be false right
            // after construction.
            _zeroSetManager.TryLoadSavedZeroSetBaseline();

            // A supported file is loaded only when the streamer has none yet; in every other case,
            // including a file already loaded, DefinitionFile records NotLoaded.
            if (_streamer.IsDefinitionFileSupported && !_streamer.IsDefinitionFileLoaded)
            {
                LoadInstalledDefinitionFile();
            }
            else
            {
                DefinitionFile = new DefinitionFileInfo(LoadDefinitionFileResult.NotLoaded, null);
            }
        }

        public PressurePadAddress Address => Streamer.Address;
        public HardwareDataMonitor DataMonitor { get; }
        /// <summary>
        /// Every assignment raises DefinitionFileChanged, even when the new value equals the old
        /// one.
        /// </summary>
        public DefinitionFileInfo DefinitionFile { get => _definitionFile; private set { _definitionFile = value; RaiseDefinitionFileChanged(value); } }
        /// <summary>
        /// True as soon as Dispose begins, not only once it has finished.
        /// </summary>
        public bool IsDisposed => _isDisposed || _isDisposing;
        public DeviceType DeviceType { get; } = DeviceType.PressurePad;
        public string DeviceTypeName => DeviceType.GetStringValue();
        public PressurePadIdentifier Identifier { get; }
        public IObservable<InstallDefinitionFileResult> InstallDefinitionFileResultChanged => _installDefinitionFileResultSubject;
        /// <summary>
        /// Always reports connected, whatever the streamer's state.
        /// </summary>
        public bool IsConnected => true;
        public bool IsDefinitionFileLoaded => Streamer.IsDefinitionFileLoaded;
        public bool IsDefinitionFileSupported => Streamer.IsDefinitionFileSupported;

        /// <summary>
        /// This property (and it's notification) is for the DeviceTile UX when the user can enable / disable the device.
        /// It is a user config value that will be saved, and a notification that anyone can use
        /// Whenever this is true the device driver will try and connect.
        /// </summary>
        public bool IsEnabled
        {
            get => _ppSettings.IsEnabled;
            set
            {
                // Writing the setting comes before the change check, so the stored value is
                // updated even when _isEnabled already matches.
                _ppSettings.IsEnabled = value;
                this.RaiseAndSetIfChanged(ref _isEnabled, value);
            }
        }

        public bool IsInitialized => Streamer.IsInitialized;
        public PressurePadError LastError { get => _lastError; private set { _lastError = value; ErrorChanged?.Invoke(this, new PressurePadErrorEventHandlerArgs(value)); } }
        public IObservable<LoadDefinitionFileResult> LoadDefinitionFileResultChanged => _loadDefinitionFileResultChanged;
        /// <summary>
        /// A holder whose scope reports an error does not count as buffering, although it still
        /// holds the device until it is stopped.
        /// </summary>
        public bool IsBuffering
        {
            get
            {
                lock (_syncRoot)
                {
                    return _acquisitionScope != null && !_acquisitionScope.HasError;
                }
            }
        }
        /// <summary>
        /// Raises StateChanged only on a real change; streamer state events are forwarded
        /// separately by Device_StateChanged and do not update this field.
        /// </summary>
        public PPDeviceState State { get => _state; private set { if (_state == value) { return; } _state = value; StateChanged?.Invoke(this, new PressurePadStateChangedEventArgs(value)); } }

        public bool IsZeroSetBaselineCaptured => _zeroSetManager.IsZeroSetBaselineCaptured;
        public int[,] ZeroSetBaseline => _zeroSetManager.ZeroSetBaseline;
        public IPressurePadZeroSetCapture ZeroSetCapture => _zeroSetManager;

        /// <inheritdoc/>
        public IDeviceCalibrationTaskFactory CalibrationTaskFactory { get; }

        /// <inheritdoc/>
        public bool CalibrationIsCleared => ZeroSetBaseline == null;

        /// <inheritdoc/>
        public int CalibrationRevision { get; private set; }

        /// <inheritdoc/>
        public Core.Calibration.ZeroLevelMethod ZeroLevelMethod => Streamer.ZeroLevelMethod;

        /// <inheritdoc/>
        public Core.Calibration.IZeroLevelInfo TryGetStoredZeroLevel()
        {
            // The stored zero level is looked up under the default zero-set folder derived from
            // the application paths.
            var baseDir = PressurePadZeroSetSerializer.GetDefaultZeroSetBasePath(_applicationPaths);
            return _zeroSetManager.TryGetStoredZeroLevelInfo(baseDir);
        }

        /// <inheritdoc/>
        public void ClearCalibration()
        {
            _zeroSetManager.ResetZeroSetBaseline();
        }

        /// <inheritdoc/>
        public void SetCalibrationBaseline(int[,] baseline)
        {
            Log.Collect.Info($"Setting calibration baseline for pressure pad {Identifier}");
            // Resets first, so the manager's baseline state changes even when the new baseline
            // matches the old one.
            _zeroSetManager.ResetZeroSetBaseline();
            _zeroSetManager.SetBaseline(baseline);
            Log.Collect.Debug($"Calibration baseline applied: {baseline.GetLength(0)}x{baseline.GetLength(1)} sensor array");
        }

        public void Dispose()
        {
            // Holding the lock means no TryStartCore or StopIfCurrent can run while the device is
            // torn down.
            lock (_syncRoot)
            {
                try
                {
                    if (_isDisposed)
                    {
                        return;
                    }
                    // Set before anything else, so a LoadInstalledDefinitionFile or result publish
                    // running on another thread sees the device as going away and returns.
                    _isDisposing = true;
                    // Unhooked before the streamer is stopped and disposed, so its shutdown cannot
                    // re-enter Device_StateChanged or DeviceOnError, which calls Stop.
                    _streamer.StateChanged -= Device_StateChanged;
                    _streamer.Error -= DeviceOnError;
                    // Runs while _isDisposed is still false; StopCore returns at once once that
                    // flag is set, so this order lets the acquisition and open scopes be released.
                    Stop();
                    _streamer.Dispose();
                    _ppSettings.EnabledChanged -= SettingsEnabledChanged;
                    if (_zeroSetManager != null)
                    {
                        _zeroSetManager.ZeroSetBaselineStateChanged -= OnZeroSetBaselineStateChanged;
                        _zeroSetManager.Dispose();
                    }
                    _subs.Dispose();
                    Messenger.Default.Unregister<LoadPressurePadCalibrationFileMessage>(this);
                    _installDefinitionFileResultSubject.Dispose();
                    _loadDefinitionFileResultChanged.Dispose();
                }
                finally
                {
                    // Set in finally, so a throwing step still marks the device disposed and a
                    // second Dispose call returns immediately.
                    _isDisposed = true;
                }
            }
        }

        public InstallDefinitionFileResult InstallDefinitionFile(FileInfo definitionFile)
        {
            Log.Collect.Info("Installing definition file: " + definitionFile);
            ArgumentNullException.ThrowIfNull(definitionFile);
            try
            {
                // The target path depends only on the streamer's identifier; for a non-BrisaVo
                // type it throws, which the outer catch reports as UnknownError.
                var installedFile = GetInstalledDefinitionFileInfo(_applicationPaths, Streamer.Identifier);
                if (!File.Exists(definitionFile.FullName))
                {
                    // A missing source raises the error event as well as publishing the result,
                    // unlike the mismatch and copy failures below, which only publish.
                    var result = new InstallDefinitionFileResult(InstallDefinitionFileResultType.SourceFileNotFound, installedFile);
                    RaiseErrorInstallingDefinitionFile(result);
                    SetInstallDefinitionResult(result);
                    return result;
                }

                // Checked before anything is deleted, so a file meant for another pad leaves the
                // current installation untouched.
                var mismatch = Streamer.FindDefinitionFileMismatch(definitionFile);
                if (mismatch != null)
                {
                    Log.Collect.Warn($"Definition file '{definitionFile.Name}' is for serials [{string.Join(", ", mismatch.FileSerials)}], " +
                                     $"but this device has serials [{string.Join(", ", mismatch.DeviceSerials)}]. Not installing it.");
                    var result = new InstallDefinitionFileResult(InstallDefinitionFileResultType.DefinitionFileForOtherDevice, installedFile, null, mismatch);
                    SetInstallDefinitionResult(result);
                    return result;
                }

                try
                {
                    // The old file is removed before the copy; if the copy then fails, the device
                    // is left with no installed file.
                    if (File.Exists(installedFile.FullName))
                    {
                        installedFile.Delete();
                    }
                }
                catch (Exception e)
                {
                    Log.Collect.Error(e, "Error deleting existing definition file");
                    var errorDeleting = new InstallDefinitionFileResult(InstallDefinitionFileResultType.ErrorDeletingExisting, installedFile);
                    RaiseErrorInstallingDefinitionFile(errorDeleting);
                    SetInstallDefinitionResult(errorDeleting);
                    return errorDeleting;
                }

                try
                {
                    if (installedFile.Directory != null && !Directory.Exists(installedFile.Directory.FullName))
                    {
                        installedFile.Directory.Create();
                    }
                    // A source that is not a readable archive is wrapped into a new archive with
                    // one entry named after the source; a valid archive is copied over the target
                    // as it is.
                    if (!IsZipValid(definitionFile.FullName))
                    {
                        //This is not a true zip file, probably just a CSV renamed to .zip
                        using (var zip = ZipFile.Open(installedFile.FullName, ZipArchiveMode.Create))
                        {
                            zip.CreateEntryFromFile(definitionFile.FullName, definitionFile.Name);
                        }

                    }
                    else
                    {
                        //regular zip file, copy it
                        definitionFile.CopyTo(installedFile.FullName, true);
                    }
                }
                catch (Exception e)
                {
                    Log.Collect.Error(e, "Error copying definition file");
                    var errorCopy = new InstallDefinitionFileResult(InstallDefinitionFileResultType.ErrorCopying, installedFile);
                    SetInstallDefinitionResult(errorCopy);
                    return errorCopy;
                }

                Log.Collect.Info("Installation was successful.");
                // Installing only places the file; it is not handed to the streamer until
                // LoadInstalledDefinitionFile runs.
                var success = new InstallDefinitionFileResult(InstallDefinitionFileResultType.Success, installedFile);
                SetInstallDefinitionResult(success);
                return success;
            }
            catch (Exception unknownError)
            {
                Log.Collect.Error(unknownError, "Unknown error saving definition file");

                // No installed-file info is reported here because the failure may have come from
                // working out that path.
                var unknownResult = new InstallDefinitionFileResult(InstallDefinitionFileResultType.UnknownError, null);
                SetInstallDefinitionResult(unknownResult);
                return unknownResult;
            }
        }

        /// <summary>
        /// Reports false only for InvalidDataException; other failures, such as a missing or locked
        /// file, are thrown to the caller.
        /// </summary>
        public static bool IsZipValid(string path)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    // Reading Entries makes the archive parse its central directory, which is
                    // where a renamed non-zip file fails.
                    _ = zip.Entries;
                    return true;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        public LoadDefinitionFileResult LoadInstalledDefinitionFile()
        {
            Log.Collect.Debug("Loading installed definition files.");

            // Checked before the streamer is touched, so a disposed streamer is not asked to load.
            if (_isDisposed || _isDisposing)
            {
                Log.Collect.Info($"Not loading the installed definition file: pressure pad {Identifier} is disposed.");
                return LoadDefinitionFileResult.DeviceNotReady;
            }

            FileInfo installedFile;
            LoadDefinitionFileResult result;
            DefinitionFileMismatch mismatch = null;
            if (!Streamer.IsDefinitionFileSupported)
            {
                Log.Collect.Info($"Definition file not supported for device '{Streamer.Name}'.");
                installedFile = null;
                result = LoadDefinitionFileResult.NotSupported;
            }
            else
            {
                installedFile = GetInstalledDefinitionFileInfo(_applicationPaths, Streamer.Identifier);
                result = Streamer.LoadDefinitionFile(installedFile);

                // Mismatch details are looked up only for this result, so DefinitionFileInfo
                // carries serials only when the file belongs to another pad.
                if (result == LoadDefinitionFileResult.DefinitionFileForOtherDevice)
                {
                    mismatch = Streamer.FindDefinitionFileMismatch(installedFile);
                }

                // Checked again because the streamer load runs outside any lock and Dispose may
                // have started meanwhile; publishing now would reach disposed subjects.
                if (_isDisposed || _isDisposing)
                {
                    Log.Collect.Info($"Pressure pad {Identifier} was disposed while loading the definition file.");
                    return LoadDefinitionFileResult.DeviceNotReady;
                }
            }
            // Only the unsupported path leaves installedFile null; there the result is published
            // but DefinitionFile keeps its previous value.
            if (installedFile == null)
            {
                SetLoadDefinitionResult(result);
                return result;
            }

            if (result == LoadDefinitionFileResult.Success)
            {
                Log.Collect.Info("Successfully loaded definition file.");
                Log.Collect.Debug("Definition file: " + installedFile.FullName);
            }
            else
            {
                Log.Collect.Warn("Could not load definition file.");
            }

            // Assigning raises DefinitionFileChanged before the load subject is updated.
            DefinitionFile = new DefinitionFileInfo(result, installedFile, mismatch);
            var loadResult = DefinitionFile.LoadResult;
            SetLoadDefinitionResult(loadResult);
            return loadResult;
        }

        /// <summary>
        /// Unlike TryStart, a device that is already held is an error here, not a null result.
        /// </summary>
        public IDisposable Start(IPressureDataBuffer buffer)
        {
            var scope = TryStart(buffer);
            if (scope == null)
            {
                throw new InvalidOperationException(
                    "Pressure pad is already buffering for another caller; call TryStart instead if a busy device is an outcome you react to rather than an error.").AddData(ToString());
            }

            return scope;
        }

        public IDisposable TryStart(IPressureDataBuffer buffer)
        {
            return TryStartCore(buffer, onYielded: null, takeFromYieldingHolder: false);
        }

        /// <summary>
        /// The callback tells this caller that a capture took the device; being given one is what
        /// lets TryStartForCapture take it.
        /// </summary>
        public IDisposable TryStartYielding(IPressureDataBuffer buffer, Action onYielded)
        {
            ArgumentNullException.ThrowIfNull(onYielded);
            return TryStartCore(buffer, onYielded, takeFromYieldingHolder: false);
        }

        /// <summary>
        /// May take the device only from a holder that started through TryStartYielding; any other
        /// holder still causes a null result.
        /// </summary>
        public IDisposable TryStartForCapture(IPressureDataBuffer buffer)
        {
            return TryStartCore(buffer, onYielded: null, takeFromYieldingHolder: true);
        }

        private IDisposable TryStartCore(IPressureDataBuffer buffer, Action onYielded, bool takeFromYieldingHolder)
        {
            Action notifyHolder = null;
            PressurePadDeviceAcquisitionScope startedScope;
            lock (_syncRoot)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException("PressurePadDevice", "The PressurePadDevice instance is disposed, cannot start").AddData(ToString());
                }

                Log.Collect.Info(".");
                // Example: a background reader started with TryStartYielding holds the device. A
                // plain TryStart gets null, while TryStartForCapture stops the reader, starts its
                // own scope and calls the reader's callback afterwards.
                if (_acquisitionScope != null)
                {
                    //A background reader (e.g. idle stance/zero-set readback) is watching this device. Capture takes the device back
                    //and the reader retries later; other callers are refused rather than silently stealing it.
                    if (!takeFromYieldingHolder || _onAcquisitionYielded == null)
                    {
                        return null;
                    }
                    notifyHolder = _onAcquisitionYielded;
                    Log.Collect.Info("Taking the pressure pad from a background reader so capture can start.");
                    // Clears _openScope, so the code below opens the streamer again for the new
                    // holder.
                    StopCore();
                }

                try
                {
                    // Reused when an open scope already exists and created otherwise; if building
                    // the acquisition scope fails, the open scope is disposed so the streamer is
                    // not left open with no holder.
                    _openScope ??= new PressurePadOpenScope(Streamer);
                    startedScope = _acquisitionScope = new PressurePadDeviceAcquisitionScope(_openScope, Streamer, buffer, DataMonitor, _ppSettings, _applicationPaths, _zeroSetManager);
                }
                catch
                {
                    _openScope?.Dispose();
                    _openScope = null;
                    throw;
                }
                // Overwrites the previous holder's callback; a null here means the new holder
                // cannot be taken over by a capture.
                _onAcquisitionYielded = onYielded;
                State = PPDeviceState.Measuring;
            }

            // Invoked after the lock is released, so the displaced holder's callback does not run
            // while _syncRoot is held.
            notifyHolder?.Invoke();

            var scope = startedScope;
            // The handle stops only its own scope. If a capture took the device, disposing the
            // reader's old handle later does nothing and cannot stop the capture.
            return Disposable.Create(() => StopIfCurrent(scope));
        }

        /// <summary>
        /// Stops the device if some consumer currently holds it, without throwing otherwise.
        /// </summary>
        public void StopIfMeasuring()
        {
            // Checking and stopping take the lock separately, and a holder whose scope has an
            // error is not stopped here.
            if (IsBuffering)
            {
                Stop();
            }
        }

        private void Stop()
        {
            lock (_syncRoot)
            {
                StopCore();
            }
        }

        private void StopIfCurrent(PressurePadDeviceAcquisitionScope scope)
        {
            lock (_syncRoot)
            {
                // Reference comparison against the scope this handle created; any later holder
                // makes this a no-op.
                if (_acquisitionScope != scope)
                {
                    return;
                }

                StopCore();
            }
        }

        //Caller must hold _syncRoot.
        private void StopCore()
        {
            // After Dispose completes, stopping does nothing; the Stop inside Dispose runs before
            // this flag is set.
            if (_isDisposed)
            {
                return;
            }
            // Cleared first so a stopped holder's callback is never used for the next takeover.
            _onAcquisitionYielded = null;
            _acquisitionScope?.Dispose();
            _acquisitionScope = null;
            _openScope?.Dispose();
            _openScope = null;
            // Raises StateChanged only if the device was not already idle.
            State = PPDeviceState.Idle;
        }

        public bool UninstallDefinitionFile()
        {
            try
            {
                // Only a file recorded by an earlier load can be removed; without one this returns
                // false and the streamer is left alone.
                if (DefinitionFile?.InstalledFile == null)
                {
                    return false;
                }

                var installedFile = DefinitionFile.InstalledFile;
                if (File.Exists(installedFile.FullName))
                {
                    installedFile.Delete();
                    Log.Collect.Info("Deleted definition file.");
                }
                // DefinitionFile is not reset afterwards, so it still names the removed file.
                Streamer.UnloadDefinitionFile();
                return true;
            }
            catch (Exception exception)
            {
                Log.Collect.Error(exception);
                return false;
            }
        }

        private static FileInfo GetCalibrationFilePath(DirectoryInfo hardwareCalibrationDirectory, string serialNumber, PressurePadDeviceType pressurePadDeviceType)
        {
            // Only BrisaVo pads have an installed-file location. Any other type throws, and
            // InstallDefinitionFile turns that into an Unknown result.
            if (pressurePadDeviceType == PressurePadDeviceType.BrisaVo)
            {
                // Example: serial 1234 gives MeX_Calibration_1234.zip in the BrisaVo subfolder of
                // the calibration directory.
                return hardwareCalibrationDirectory.Subdir("BrisaVo").GetFileInfo($"MeX_Calibration_{serialNumber}.zip");
            }
            throw new NotImplementedException("PressurePadDeviceType: " + pressurePadDeviceType);
        }

        private void Device_StateChanged(PPDeviceState padEvent)
        {
            // Forwards the streamer's state as it is; State and its backing field are not changed
            // by this.
            StateChanged?.Invoke(this, new PressurePadStateChangedEventArgs(padEvent));
        }

        private void DeviceOnError(IPressurePadStreamer sender, PressurePadErrorEventArgs args)
        {
            Log.Collect.Warn($"Stopping on device error: {args.Error.FriendlyErrorMessage}\n\n{args.Error.TechnicalErrorMessage}");
            // Stopping first releases the acquisition before the dialog is requested and LastError
            // raises ErrorChanged.
            Stop();
            var error = args.Error;
            Messenger.Default.Send(new TelnoRenDialogMessage("Stance sensor error", GetErrorMessage(error.Error), MessageBoxButton.OK, TelnoRenDialogsEnum.Error, error.FriendlyErrorMessage, error.Exception));
            LastError = error;
        }

        private string GetErrorMessage(PressurePadErrorType errorType)
        {
            switch (errorType)
            {
                // OK maps to an empty message; any error type not listed here throws.
                case PressurePadErrorType.OK:
                    return "";
                case PressurePadErrorType.ConfigurationFailed:
                    return "The stance sensor was not properly configured. Please read the balance plate setup guide on how to configure it or continue without stance data.";
                case PressurePadErrorType.ErrorReadingData:
                    return "There was an error reading data from the stance sensor.";
                case PressurePadErrorType.DriversNotInstalled:
                    return "The drivers for the stance sensor are not installed. Please install them and try again.";
                case PressurePadErrorType.LostConnectionDuringRead:
                    return "The device was unexpectedly disconnected. Please reconnect it and try again.";
                case PressurePadErrorType.CouldNotConnect:
                    return "Could not connect to stance sensor. Please make sure it is connected and try again.";
                case PressurePadErrorType.Unknown:
                    return "An error occurred with the stance sensor.";
                default:
                    throw new ArgumentOutOfRangeException("errorType", errorType, null);
            }
        }

        private static FileInfo GetInstalledDefinitionFileInfo(IApplicationPaths applicationPaths, PressurePadIdentifier id)
        {
            var serialNumber = "NoSerial";
            // A blank identifier falls back to a fixed name, so every such pad shares one
            // installed-file path.
            if (string.IsNullOrWhiteSpace(id.Identifier))
            {
                Log.Collect.Warn("No serial number available, using a dummy number.");
            }
            else
            {
                // Only the part before the first hyphen is used, so an identifier such as 1234-2
                // maps to serial 1234.
                serialNumber = id.Identifier.Split('-')[0];
            }
            return GetCalibrationFilePath(applicationPaths.HardwareCalibrationDir, serialNumber, id.Type);
        }

        private void OnLoadCalibrationFile(LoadPressurePadCalibrationFileMessage message)
        {
            // Each early return below happens before the try, so the received folder and its files
            // are left in place.
            if (!Directory.Exists(message.Folder))
            {
                Log.Collect.Warn($"The folder where the new calibration file was supposed to be does not exist: {message.Folder}");
                return;
            }
            // The extension comparison is exact and case-sensitive, so a file ending in .MXD is
            // not picked up.
            var files = Directory.GetFiles(message.Folder).Where(@file => Path.GetExtension(@file) == ".mxd").Select(v => new FileInfo(v));
            var enumerable = files as IList<FileInfo> ?? files.ToList();
            if (!enumerable.Any())
            {
                Log.Collect.Warn($"There are no calibration files in the received folder: {message.Folder}. No new calibration file to install");
                return;
            }

            // With several candidates it is unclear which one to install, so none is installed.
            if (enumerable.Count() > 1)
            {
                Log.Collect.Warn($"We expected one calibration file as the output from SensorEdge Diagnostics, but there are {enumerable.Count()}. Folder: {message.Folder}");
                return;
            }

            try
            {
                Log.Collect.Info("Starting to install and load a new calibration file from SensorEdge Diagnostics...");
                // The temporary archive is written into the received folder, so the cleanup below
                // removes it with the other files.
                var tempFile = new FileInfo(Path.Combine(message.Folder, $"{Guid.NewGuid()}.zip"));

                using (var zip = ZipFile.Open(tempFile.FullName, ZipArchiveMode.Create))
                {
                    var file = enumerable.First();
                    zip.CreateEntryFromFile(file.FullName, file.Name);
                }

                // The install result is not checked; the load runs in any case and reports its own
                // outcome.
                InstallDefinitionFile(tempFile);
                LoadInstalledDefinitionFile();
                Log.Collect.Info("Done installing and loading a new calibration file from SensorEdge Diagnostics");
            }
            catch (Exception ex)
            {
                Log.Collect.Error(ex);
            }
            finally
            {
                if (Directory.Exists(message.Folder))
                {
                    // Deletes every file in the folder, including the source .mxd and the
                    // temporary archive, and logs each failure without stopping.
                    foreach (var file in Directory.GetFiles(message.Folder))
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Collect.Warn(e, $"Failed to delete temporary file '{file}'");
                        }
                    }

                    try
                    {
                        // Non-recursive delete; any subfolder or undeleted file makes it fail, and
                        // the failure is only logged.
                        Directory.Delete(message.Folder);
                    }
                    catch (Exception e)
                    {
                        Log.Collect.Error(e, $"Unable to clean up temporary directory '{message.Folder}'");
                    }
                }
            }
        }

        private void RaiseDefinitionFileChanged(DefinitionFileInfo definitionFileInfo)
        {
            DefinitionFileChanged?.Invoke(definitionFileInfo);
        }

        private void RaiseErrorInstallingDefinitionFile(InstallDefinitionFileResult result)
        {
            ErrorInstallingDefinitionFile?.Invoke(this, new ErrorInstallingDefinitionFileEventArgs(result));
        }

        private void SetInstallDefinitionResult(InstallDefinitionFileResult result)
        {
            // After disposal begins the subject may already be disposed, so publishing is skipped;
            // the catch covers the race where Dispose runs between this check and OnNext.
            if (_isDisposed || _isDisposing)
            {
                return;
            }
            try
            {
                _installDefinitionFileResultSubject.OnNext(result);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void SetLoadDefinitionResult(LoadDefinitionFileResult? result)
        {
            // A null result publishes nothing.
            if (result.HasValue)
            {
                if (_isDisposed || _isDisposing)
                {
                    return;
                }
                try
                {
                    _loadDefinitionFileResultChanged.OnNext(result.Value);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void SettingsEnabledChanged(bool doEnable)
        {
            IsEnabled = doEnable;
        }

        private void OnZeroSetBaselineStateChanged(PressurePadIdentifier identifier, bool isCaptured)
        {
            // The revision increases on every baseline change, so observers can tell that a new
            // baseline was applied even when the captured flag stays the same.
            CalibrationRevision++;
            this.RaisePropertyChanged(nameof(CalibrationIsCleared));
            this.RaisePropertyChanged(nameof(CalibrationRevision));
            this.RaisePropertyChanged(nameof(ZeroSetBaseline));
            this.RaisePropertyChanged(nameof(IsZeroSetBaselineCaptured));
            Log.Collect.Debug($"Zero set baseline state changed for device {identifier}: captured = {isCaptured}");
        }

        public bool Equals(PressurePadIdentifier other)
        {
            // Identity is the identifier alone, as in the equality members below.
            return Identifier.Equals(other);
        }

        public override string ToString()
        {
            return $"PressurePadDevice {Identifier} {Address}";
        }

        #region Equality

        public bool Equals(IDataDeviceModel other)
        {
            // Any data device that is not a pressure pad compares unequal.
            return other is IPressurePadDevice device && Equals(Identifier, device.Identifier);
        }

        public bool Equals(IPressurePadDevice other)
        {
            return other != null && Equals(Identifier, other.Identifier);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            // Equal to any IPressurePadDevice with the same identifier, not only to instances of
            // this class.
            return ReferenceEquals(this, obj) || obj is IPressurePadDevice other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Based on the identifier alone, matching Equals, so two devices for the same pad hash
            // alike.
            return Identifier?.GetHashCode() ?? 0;
        }

        #endregion
    }
}
