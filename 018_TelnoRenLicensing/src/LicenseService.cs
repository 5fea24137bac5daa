/*
 * Decides whether the installed product license may be used. It combines three sources: an
 * encrypted license key read from a disk package, a cached or fresh license-server response, and a
 * time helper that judges whether the system clock can be trusted. The constructor migrates old
 * storage, removes a legacy file and loads the key and any stored response. IsValid and the static
 * GetLicenseState then run a chain of checks over that state, and several of those checks write
 * timestamps, the machine ID and an offline-usage counter back to the package. StartRemoteCheck
 * runs VerifyLicenseRemote in the background, replacing the cached response, resetting offline
 * counters on a valid answer and recording whether the server was reached. Four events tell
 * listeners when this state moves.
 */
using System;
using System.Globalization;
using MotionCatalyst.Logging;
using System.IO;
using System.Net.NetworkInformation;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;
using ProductInformation = TelnoRen.Installation.Info.ProductInformation;
using MotionCatalystLicense = TelnoRen.Licensing.Core.MotionCatalystLicense;
using LicenseProducts = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseProducts;
using LicenseType = TelnoRen.Licensing.Core.MotionCatalystLicense.LicenseType;
using EncryptedLicense = TelnoRen.Licensing.Core.Infralution.EncryptedLicense;
using EncryptedLicenseProvider = TelnoRen.Licensing.Core.Infralution.EncryptedLicenseProvider;
using LicenseProductInfoDecoder = TelnoRen.Licensing.Core.LicenseProductInfoDecoder;
using Response = TelnoRen.Licensing.Core.Api.v2.Dto.Response;
using ResponseExtensions = TelnoRen.Licensing.ResponseExtensions;
using ResponseLicense = TelnoRen.Licensing.Core.Api.v2.Dto.ResponseLicense;
using ResponseVersions = TelnoRen.Licensing.Core.Api.v2.Dto.ResponseVersions;
using OwnerType = TelnoRen.Licensing.Core.Api.v2.Types.OwnerType;
using System.ComponentModel;
using TelnoRen.Utilities.Network;

namespace TelnoRen.Licensing
{
    /// <summary>
    /// Holds the loaded license, the latest server response and the server reachability for one
    /// process. Fields written by the background check, such as _remoteCheckResult,
    /// _licenseServerReachability and SmartTimeResult, are read by the public queries from the
    /// caller's thread.
    /// </summary>
    public sealed class LicenseService : ILicenseService, IDisposable
    {
        /// <summary>
        /// Starts as Unknown. It becomes Reached when a response arrives and Unreachable when the
        /// server request fails, and no code here sets it back to Unknown.
        /// </summary>
        private enum LicenseServerReachability
        {
            Unknown,
            Reached,
            Unreachable
        }
        /// <summary>
        /// Name of a file in the license directory that is deleted on startup if present.
        /// </summary>
        private const string LegacyEvaluationLicenseFileName = "Evaluation.lic";
        /// <summary>
        /// Number of new sessions a machine may start without a successful online check; every
        /// valid server answer resets the stored counter to this value. Example: at 70, the first
        /// new session stores 69, and once 0 is stored IsValid fails until the server answers
        /// again.
        /// </summary>
        private const int MaxOfflineUsages = 70;
        private readonly Installation.Info.IApplicationPaths _applicationPaths;
        private readonly bool _includeBetasInNewVersionCheck;
        private readonly EncryptedLicenseProvider _licenseProvider;
        private readonly LicenseProducts _productType;
        private readonly TelnoRenLicenseDecryption _telnoRenLicenseDecryption;
        private readonly ILicenseTimeHelper _timeHelper;
        /// <summary>
        /// The background check in flight, or null before the first one. StartRemoteCheck uses it
        /// to refuse a second concurrent check, and Dispose waits on it.
        /// </summary>
        private Task? _licenseCheckTask;
        /// <summary>
        /// Guards starting and disposing the background check so the task and its token source are
        /// always swapped together.
        /// </summary>
        private readonly Lock _syncRoot = new();
        /// <summary>
        /// Replaced on every StartRemoteCheck. Dispose cancels it and then nulls it, which is why
        /// later uses go through the null-conditional operator.
        /// </summary>
        private CancellationTokenSource _licenseCheckCts = new();
        /// <summary>
        /// Unique per service instance. It is written to the disk package as CurrentSessionId so
        /// EnforceOfflineUsageLimit can tell a repeat call within this process from a new launch.
        /// </summary>
        private readonly string _sessionId = Guid.NewGuid().ToString();
        private readonly MotionCatalyst.Settings.ISettingsModel _settingsModel;
        private readonly Model.Interfaces.FeatureFlags.Categories.Activities.IActivityFlagsModel _activityFlagsModel;
        private readonly IRemoteLicenseService _remoteLicenseService;
        private readonly IUniqueMachineIDService _uniqueMachineIdService;
        private bool _isDisposed;
        /// <summary>
        /// Either the fresh server result or one rebuilt from stored XML; RemoteVerificationState
        /// records which of the two it is.
        /// </summary>
        private ValidateLicenseRemoteResult? _remoteCheckResult;
        private readonly INetworkConnectivity _networkConnectivity;
        /// <summary>
        /// Volatile because the background check writes it while IsValid, DetectTimeTampering and
        /// GetLicenseState read it on other threads.
        /// </summary>
        private volatile LicenseServerReachability _licenseServerReachability = LicenseServerReachability.Unknown;

        /// <summary>
        /// Startup order matters. Package migration runs before any other disk package access, the
        /// legacy file is removed next, and only then are the key and stored response loaded, which
        /// raises LicenseChanged once. The SNTP refresh is not awaited, so its samples may still be
        /// missing on the first validity check.
        /// </summary>
        public LicenseService(Installation.Info.IApplicationPaths applicationPaths, bool includeBetasInNewVersionCheck,
            LicenseProducts productType, ILicenseTimeHelper licenseTimeHelper,
            MotionCatalyst.Settings.ISettingsModel settingsModel, Model.Interfaces.FeatureFlags.Categories.Activities.IActivityFlagsModel activityFlagsModel,
            IRemoteLicenseService remoteLicenseService, IUniqueMachineIDService uniqueMachineIdService,
            INetworkConnectivity networkConnectivity)
        {

            ArgumentNullException.ThrowIfNull(licenseTimeHelper);
            ArgumentNullException.ThrowIfNull(settingsModel);
            ArgumentNullException.ThrowIfNull(activityFlagsModel);
            ArgumentNullException.ThrowIfNull(remoteLicenseService);
            ArgumentNullException.ThrowIfNull(uniqueMachineIdService);

            _uniqueMachineIdService = uniqueMachineIdService;
            _activityFlagsModel = activityFlagsModel;
            _remoteLicenseService = remoteLicenseService;
            _settingsModel = settingsModel;
            _applicationPaths = applicationPaths;
            _includeBetasInNewVersionCheck = includeBetasInNewVersionCheck;
            _productType = productType;
            _telnoRenLicenseDecryption = TelnoRenLicenseDecryption.FromDefaults();
            _licenseProvider = new EncryptedLicenseProvider();
            _timeHelper = licenseTimeHelper;
            // Fire-and-forget: refresh the time peer cache so verification has a foundation if the app was
            // just installed and there are no cached samples. Result is intentionally discarded.
            _timeHelper.UpdateFromSntpServersAsync();
            // Checked after the time refresh has been started, so a null connectivity service
            // still throws from the constructor before any license file is touched.
            _networkConnectivity = networkConnectivity ?? throw new ArgumentNullException(nameof(networkConnectivity));

            // Starts as an empty license so every query works even when no key can be read.
            // UpdateLicensingFromFiles replaces it only when the key verifies.
            LicenseInformation = new MotionCatalystLicense();

            using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
            {
                // Handles upgrade from pre-16.0.0 license locations (plaintext data in installation dir /
                // user areas). Checked before any other license file operations.
                diskPackage.HandleUpgradeToLicensePackage();
            }

            // Runs after the package migration, so a file left in the license directory by the
            // migration is also removed.
            TryRemoveLegacyEvaluationLicenseFile();

            // Loads the key and any machine-bound stored response, so queries have data before the
            // first remote check.
            UpdateLicensingFromFiles();
        }

        public MotionCatalystLicense LicenseInformation { get; private set; }

        /// <summary>
        /// True only while VerifyLicenseRemote runs between its tampering check and its final
        /// block.
        /// </summary>
        public bool IsRemoteVerificationActive { get; private set; }
        /// <summary>
        /// Becomes true on the first response and stays true until a later check fails to reach the
        /// server.
        /// </summary>
        public bool HasLicenseServerAnswered =>
            _licenseServerReachability == LicenseServerReachability.Reached;

        private bool IsLicenseServerKnownUnreachable =>
            _licenseServerReachability == LicenseServerReachability.Unreachable;
        /// <summary>
        /// Null until a stored response is loaded or the server answers.
        /// </summary>
        public Response? RemoteCheckResponse => _remoteCheckResult?.Content;
        public RemoteVerificationStateEnum RemoteVerificationState { get; private set; }
        /// <summary>
        /// Last SmartTime snapshot. DetectTimeTampering refreshes it on every call, while
        /// HasLicenseExpired fills it only when it is still null.
        /// </summary>
        public SmartTime? SmartTimeResult { get; private set; }

        /// <summary>
        /// Repeated calls return at once under the lock. The session ID is cleared first so the
        /// next launch counts as a new offline session. Then the background check is cancelled and
        /// waited on for at most two seconds; any exception while waiting or disposing is
        /// swallowed, and the instance is still marked disposed.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                if (_isDisposed)
                    return;

                ClearSessionId();

                _licenseCheckCts?.Cancel();
                try
                {
                    // The wait is bounded, so a hung server call delays shutdown by two seconds at
                    // most.
                    _licenseCheckTask?.Wait(TimeSpan.FromSeconds(2));
                    _licenseCheckCts?.Dispose();
                    _licenseCheckCts = null!;
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Removes the legacy evaluation file only when it exists. A failed delete is logged and
        /// startup continues.
        /// </summary>
        private void TryRemoveLegacyEvaluationLicenseFile()
        {
            var legacyEvaluationLicensePath = Path.Combine(_applicationPaths.LicenseDir.FullName, LegacyEvaluationLicenseFileName);
            if (!File.Exists(legacyEvaluationLicensePath))
                return;

            try
            {
                File.Delete(legacyEvaluationLicensePath);
                Log.Licensing.Info($"Deleted legacy evaluation license file: {legacyEvaluationLicensePath}");
            }
            catch (Exception ex)
            {
                // Best effort cleanup only. Runtime licensing logic no longer treats this file as valid.
                Log.Licensing.Warn(ex, "Unable to delete evaluation license file.");
            }
        }

        // Event that is notified when the license has changed.
        public event Action? LicenseChanged;
        public event Action<Response>? RemoteVerificationChanged;

        /// <summary>
        /// Calls each subscriber separately, so a throwing handler is logged and the rest still
        /// run. Copying the delegate first keeps a concurrent unsubscribe from nulling it between
        /// the check and the loop.
        /// </summary>
        private void RaiseLicenseChanged()
        {
            var handler = LicenseChanged;
            if (handler == null)
                return;

            foreach (var listener in handler.GetInvocationList())
            {
                try
                {
                    ((Action)listener).Invoke();
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Error notifying license changed listeners.");
                }
            }
        }

        /// <summary>
        /// Same per-listener isolation as RaiseLicenseChanged, applied to
        /// LicenseVerificationChanged subscribers.
        /// </summary>
        private void RaiseLicenseVerificationChanged(LicenseVerification verification)
        {
            var handler = LicenseVerificationChanged;
            if (handler == null)
                return;

            foreach (var listener in handler.GetInvocationList())
            {
                try
                {
                    ((Action<LicenseVerification>)listener).Invoke(verification);
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Error notifying license verification listeners.");
                }
            }
        }

        /// <summary>
        /// Starts at most one background check: a call made while the previous task is unfinished
        /// is ignored. RunRemoteCheckAsync runs synchronously up to its first await, so the
        /// tampering check, key read and Started event at the top of VerifyLicenseRemote happen
        /// while the lock is still held.
        /// </summary>
        public void StartRemoteCheck()
        {
            lock (_syncRoot)
            {
                if (_licenseCheckTask is { IsCompleted: false })
                {
                    Log.Licensing.Debug("Remote check already in progress - ignoring request");
                    return;
                }

                // The previous task has finished by this point, so cancelling its source only
                // releases it before a fresh token is made for the new run.
                _licenseCheckCts?.Cancel();
                _licenseCheckCts?.Dispose();
                _licenseCheckCts = new CancellationTokenSource();
                _licenseCheckTask = RunRemoteCheckAsync(_licenseCheckCts.Token);
            }
        }

        /// <summary>
        /// Keeps the stored task from faulting. Cancellation and every other exception end here, so
        /// waiting on _licenseCheckTask does not rethrow them.
        /// </summary>
        private async Task RunRemoteCheckAsync(CancellationToken token)
        {
            try
            {
                await VerifyLicenseRemote(token);
            }
            catch (OperationCanceledException)
            {
                // Expected when force-closing the client
            }
            catch (Exception ex)
            {
                Log.Licensing.Error(ex, "Remote check failed unexpectedly");
            }
        }

        /// <summary>
        /// Treats the license as expired whenever the time can't be trusted. Before comparing, it
        /// copies the expiry from the server response, using a far-future fallback (start of 2099,
        /// UTC) when the response has none. Example: an expiry one day before the trusted clock
        /// reading gives true, and an untrusted clock gives true whatever the dates.
        /// </summary>
        public bool HasLicenseExpired()
        {
            if (RemoteCheckResponse is not null)
            {
                LicenseInformation.LicenseExpires =
                    RemoteCheckResponse.License.LicenseExpireWrapper?.UtcDateTime ?? new DateTime(2099, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            }

            // Reuses the snapshot DetectTimeTampering left if there is one, so the expiry check
            // and the tampering check see the same clock reading.
            SmartTimeResult ??= _timeHelper.GetSmartTime();
            if (SmartTimeResult is null || !SmartTimeResult.IsSystemClockCorrect)
            {
                Log.Licensing.Warn("Time might have been tampered with, so we say the license is expired to be safe.");
                return true;
            }

            // The system-clock reading can be used directly because an incorrect clock already
            // returned above.
            bool isExpired = SmartTimeResult.SystemClockTime > LicenseInformation.LicenseExpires;
            if (isExpired)
            {
                Log.Licensing.Warn($"License expired on {LicenseInformation.LicenseExpires:yyyy-MM-dd}, current time is {SmartTimeResult.SystemClockTime:yyyy-MM-dd}");
            }

            return isExpired;
        }

        /// <summary>
        /// Regular and Trial count as installed, None and Evaluation do not, and any other
        /// LicenseType value throws.
        /// </summary>
        public bool HasInstalledLicense()
        {
            return LicenseInformation.Type switch
            {
                LicenseType.Regular => true,
                LicenseType.Trial => true,
                LicenseType.None => false,
                LicenseType.Evaluation => false,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Returns true when the cached state no longer justifies offline use; the first failing
        /// rule wins. In order, the rules are: suspected tampering, a missing SmartTime, a stored
        /// machine ID that doesn't match this machine, an unparsable last-check or response
        /// timestamp, last usage more than 7 days ago, or response or last check more than 14 days
        /// old. Example: a response stored 15 days before the SmartTime reading gives true even if
        /// every other rule passes.
        /// </summary>
        private bool RequiresOnlineCheck()
        {
            using var diskPackage = new LicenseDiskPackage(_applicationPaths);

            if (DetectTimeTampering())
            {
                Log.Licensing.Warn("Time tampering detected - online check required");
                return true;
            }

            if (SmartTimeResult == null)
            {
                Log.Licensing.Warn("SmartTime result is null - online check required");
                return true;
            }

            // A package without a stored machine ID fails here, because VerifyMachineId rejects
            // empty values.
            var storedMachineId = diskPackage.GetValue(LicenseDiskPackage.Keys.MachineId);
            if (!VerifyMachineId(storedMachineId))
            {
                Log.Licensing.Warn("Machine ID mismatch - online check required");
                return true;
            }

            var lastCheckStr = diskPackage.GetValue(LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck);
            var responseTimestampStr = diskPackage.GetValue(LicenseDiskPackage.Keys.ResponseTimestamp);

            // Every age below is measured against the SmartTime reading that DetectTimeTampering
            // has just stored.
            var currentTime = SmartTimeResult.SystemClockTime;

            // Only check if timestamps are recently modified with respect to current time
            if (!DateTime.TryParse(lastCheckStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastCheck) ||
                !DateTime.TryParse(responseTimestampStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime responseTimestamp))
            {
                Log.Licensing.Warn("Missing or invalid timestamps - online check required");
                return true;
            }

            var lastUsageStr = diskPackage.GetValue(LicenseDiskPackage.Keys.LastUsageTimestamp);
            // A missing or unparsable last-usage value skips the 7-day rule rather than forcing a
            // check.
            if (DateTime.TryParse(lastUsageStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastUsage))
            {
                if ((currentTime - lastUsage).TotalDays > 7)
                {
                    Log.Licensing.Info($"Last usage was {(currentTime - lastUsage).TotalDays:F1} days ago - online check required");
                    return true;
                }
            }

            // Either timestamp alone crossing 14 days is enough, so a recent check with an old
            // stored response still needs the server.
            if ((currentTime - responseTimestamp).TotalDays > 14 ||
                (currentTime - lastCheck).TotalDays > 14)
            {
                Log.Licensing.Info($"License response or last check is too old - online check required");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Detects time tampering by comparing the local system clock against trusted time sources.
        /// Initial cache refresh is triggered asynchronously from the constructor; when this detects a
        /// clock discrepancy it triggers StartRemoteCheck() which auto-refreshes the cache via
        /// VerifyLicenseRemote, so an online instance always has a fresh verified time. If an offline
        /// instance still can't reach the time servers, its next launch's IsValid path (via
        /// RequiresOnlineCheck) will attempt online revalidation — where it'll fail without network,
        /// and the 14-day rule in RequiresOnlineCheck lets the app keep running on its cached check
        /// state until the threshold is crossed.
        /// </summary>
        private bool DetectTimeTampering(bool insideRemoteCheck = false)
        {
            try
            {
                // Takes a fresh snapshot on every call and publishes it through SmartTimeResult
                // for the checks that follow.
                SmartTimeResult = _timeHelper.GetSmartTime();

                if (SmartTimeResult == null)
                {
                    Log.Licensing.Warn("SmartTime result is null - treating as potential tampering");
                    return true;
                }

                // A trusted clock also refreshes LastUsageTimestamp on disk.
                if (SmartTimeResult.IsSystemClockCorrect)
                {
                    UpdateLastUsageTimestamp();
                    return false;
                }

                // An untrusted clock is forgiven only inside a remote check or while the server is
                // not known to be unreachable. The SNTP refresh is started without awaiting it. If
                // a previously saved time exists, the method returns false and starts a remote
                // check, unless it is already inside one, so a check never starts itself.
                if (insideRemoteCheck || !IsLicenseServerKnownUnreachable)
                {
                    Log.Licensing.Trace("Time discrepancy detected - updating time from servers");
                    _timeHelper.UpdateFromSntpServersAsync();

                    if (SmartTimeResult.SavedTime != null)
                    {
                        if (!insideRemoteCheck)
                        {
                            StartRemoteCheck();
                        }

                        return false;
                    }
                }

                // Reached when the server is known unreachable outside a remote check, or when no
                // saved time exists.
                Log.Licensing.Warn("Time tampering detected: System clock is not correct according to time helper");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the time helper counts as tampering, so callers fall back to
                // requiring validation.
                Log.Licensing.Error(ex, "Error checking for time tampering - treating as potential tampering");
                return true;
            }
        }

        /// <summary>
        /// Writes LastUsageTimestamp in the round-trip "O" format, so later parsing with
        /// RoundtripKind restores the same instant. It uses the system clock when SmartTime trusts
        /// it, otherwise the saved verified time, and writes nothing when neither is available. IO
        /// and access errors get three attempts with 100 ms pauses.
        /// </summary>
        private void UpdateLastUsageTimestamp()
        {
            const int MaxRetries = 3;
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    using var diskPackage = new LicenseDiskPackage(_applicationPaths);
                    var smartTime = _timeHelper.GetSmartTime();

                    if (!smartTime.IsSystemClockCorrect && smartTime.SavedTime == null)
                    {
                        break;
                    }

                    // SavedTime is non-null in the untrusted branch because the previous check
                    // breaks when both the clock and the saved time are unusable.
                    var timestampToUse = smartTime.IsSystemClockCorrect
                        ? smartTime.SystemClockTime
                        : smartTime.SavedTime!.Value;

                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastUsageTimestamp, timestampToUse.ToString("O"));
                    Log.Licensing.Debug($"Updated last usage timestamp to {timestampToUse:O} (verified: {smartTime.IsSystemClockCorrect})");
                    break;
                }
                catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && i < MaxRetries - 1)
                {
                    Log.Licensing.Debug($"Retrying UpdateLastUsageTimestamp (attempt {i + 1}/{MaxRetries})");
                    Thread.Sleep(100);
                }
                catch (Exception innerEx) when (innerEx is IOException || innerEx is UnauthorizedAccessException)
                {
                    Log.Licensing.Warn(innerEx, "Failed to update last usage timestamp after multiple retries");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Failed to update last usage timestamp");
                    break;
                }
            }
        }

        /// <summary>
        /// Null or empty stored IDs never match, so a package without a machine binding always
        /// fails this check.
        /// </summary>
        private bool VerifyMachineId(string storedMachineId)
        {
            if (string.IsNullOrEmpty(storedMachineId))
                return false;
            return storedMachineId == _uniqueMachineIdService.UniqueMachineIdentifier;
        }

        /// <summary>
        /// Gatekeeper for offline use that both reads and updates the counter and timestamps in the
        /// disk package. The first call in a process whose stored CurrentSessionId differs consumes
        /// one usage and claims the session; later calls in the same process only refresh
        /// timestamps. Example: a stored count of 5 with another session ID becomes 4 and returns
        /// true, while a stored 0 returns false. A valid server answer in this run bypasses the
        /// counter and resets it.
        /// </summary>
        private bool EnforceOfflineUsageLimit()
        {
            const int MaxRetries = 3;
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    using var diskPackage = new LicenseDiskPackage(_applicationPaths);

                    var storedMachineId = diskPackage.GetValue(LicenseDiskPackage.Keys.MachineId);
                    if (!VerifyMachineId(storedMachineId))
                    {
                        Log.Licensing.Warn("Machine ID mismatch during offline usage check - possible license transfer");
                        return false;
                    }

                    // Read before any writes below, so the session claim at the end cannot affect
                    // this decision.
                    bool isSameSession = diskPackage.GetValue(LicenseDiskPackage.Keys.CurrentSessionId) == _sessionId;

                    // If the license server has answered with a valid license, skip the offline limit
                    if (HasLicenseServerAnswered && RemoteCheckResponse?.GetLicenseStatus() == LicenseStatus.LicenseValid)
                    {
                        UpdateLastSuccessfulOnlineCheck();
                        return true;
                    }

                    var remainingUsagesStr = diskPackage.GetValue(LicenseDiskPackage.Keys.RemainingOfflineUsages);
                    // A missing or non-numeric count falls back to MaxOfflineUsages, but only a
                    // missing value is written back immediately.
                    var remainingUsages = !string.IsNullOrEmpty(remainingUsagesStr)
                        && int.TryParse(remainingUsagesStr, out var parsed) ? parsed : MaxOfflineUsages;

                    if (string.IsNullOrEmpty(remainingUsagesStr))
                    {
                        diskPackage.SetValue(LicenseDiskPackage.Keys.RemainingOfflineUsages, MaxOfflineUsages.ToString());
                    }

                    // Uses the raw system-clock reading of SmartTime here, whether or not it is
                    // trusted.
                    var currentTime = _timeHelper.GetSmartTime().SystemClockTime;
                    var lastUsageStr = diskPackage.GetValue(LicenseDiskPackage.Keys.LastOfflineUsageTimestamp);
                    if (!string.IsNullOrEmpty(lastUsageStr) &&
                        DateTime.TryParse(lastUsageStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastUsage))
                    {
                        var timeSinceLastUse = currentTime - lastUsage;
                        Log.Licensing.Debug($"Last usage timestamp: {lastUsage:O}");
                        // A last offline use later than now means the clock went backwards, so
                        // offline use is refused.
                        if (timeSinceLastUse.TotalDays < 0)
                        {
                            Log.Licensing.Warn("Possible time manipulation detected - negative time since last usage");
                            return false;
                        }
                    }

                    var lastOnlineCheckStr = diskPackage.GetValue(LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck);
                    if (!string.IsNullOrEmpty(lastOnlineCheckStr) &&
                        DateTime.TryParse(lastOnlineCheckStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime lastOnlineCheck))
                    {
                        // More than 14 days since the last successful online check refuses offline
                        // use regardless of how many usages remain.
                        if ((currentTime - lastOnlineCheck).TotalDays > 14)
                        {
                            Log.Licensing.Warn($"Exceeded maximum days without online check: {(currentTime - lastOnlineCheck).TotalDays:F1} days");
                            return false;
                        }
                    }
                    else
                    {
                        // With no recorded online check, the current time becomes the start of the
                        // 14-day window.
                        diskPackage.SetValue(LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck, currentTime.ToString("O"));
                    }

                    // Repeat calls within the same process are free; only a new session consumes
                    // the counter.
                    if (isSameSession)
                    {
                        diskPackage.SetValue(LicenseDiskPackage.Keys.LastOfflineUsageTimestamp, currentTime.ToString("O"));
                        diskPackage.SetValue(LicenseDiskPackage.Keys.LastUsageTimestamp, currentTime.ToString("O"));
                        return true;
                    }

                    // The count is checked before decrementing, so a stored 1 allows one more
                    // session and leaves 0.
                    if (remainingUsages <= 0)
                    {
                        Log.Licensing.Warn("No offline usages remaining - online validation required");
                        return false;
                    }

                    remainingUsages--;
                    diskPackage.SetValue(LicenseDiskPackage.Keys.RemainingOfflineUsages, remainingUsages.ToString());
                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastOfflineUsageTimestamp, currentTime.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastUsageTimestamp, currentTime.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.CurrentSessionId, _sessionId);

                    Log.Licensing.Info($"Offline usage - {remainingUsages} usages remaining before online validation required");
                    return true;
                }
                catch (IOException) when (i < MaxRetries - 1)
                {
                    Log.Licensing.Debug($"Retrying EnforceOfflineUsageLimit (attempt {i + 1}/{MaxRetries})");
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Error enforcing offline usage limit");
                    return false;
                }
            }
            Log.Licensing.Error("Failed to enforce offline usage limit after multiple retries");
            return false;
        }

        /// <summary>
        /// Clears the stored session so the next process counts as a new offline session; Dispose
        /// calls this. IO failures get up to three attempts, and any other error stops at once.
        /// </summary>
        private void ClearSessionId()
        {
            const int MaxRetries = 3;
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    using var diskPackage = new LicenseDiskPackage(_applicationPaths);
                    diskPackage.SetValue(LicenseDiskPackage.Keys.CurrentSessionId, null);
                    return;
                }
                catch (IOException) when (i < MaxRetries - 1)
                {
                    Log.Licensing.Debug($"Retrying ClearSessionId (attempt {i + 1}/{MaxRetries})");
                    Thread.Sleep(100);
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Failed to clear session ID");
                    return;
                }
            }
            Log.Licensing.Error("Failed to clear session ID after multiple retries");
        }

        /// <summary>
        /// Records a successful online validation. Every timestamp gets the same value, the machine
        /// ID is rebound to this machine and the offline counter goes back to MaxOfflineUsages,
        /// which lets RequiresOnlineCheck and EnforceOfflineUsageLimit pass again. It also clears
        /// OnlineValidationRequired. Retries work as in UpdateLastUsageTimestamp.
        /// </summary>
        private void UpdateLastSuccessfulOnlineCheck()
        {
            const int MaxRetries = 3;
            for (int i = 0; i < MaxRetries; i++)
            {
                try
                {
                    using var diskPackage = new LicenseDiskPackage(_applicationPaths);
                    var smartTime = _timeHelper.GetSmartTime();
                    DateTime timeToUse;

                    // Prefers the server's UTC time over the local reading so the stored
                    // timestamps don't depend on the local clock; a default UTCTime means the
                    // server sent none.
                    if (RemoteCheckResponse != null && RemoteCheckResponse.UTCTime != default)
                    {
                        timeToUse = RemoteCheckResponse.UTCTime;
                        Log.Licensing.Info($"Using server time for timestamp updates: {timeToUse:O}");
                    }
                    else
                    {
                        timeToUse = smartTime.SystemClockTime;
                        Log.Licensing.Info($"Using SmartTime for timestamp updates: {timeToUse:O}");
                    }

                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastSuccessfulOnlineCheck, timeToUse.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastUsageTimestamp, timeToUse.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.ResponseTimestamp, timeToUse.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.LastOfflineUsageTimestamp, timeToUse.ToString("O"));
                    diskPackage.SetValue(LicenseDiskPackage.Keys.MachineId, _uniqueMachineIdService.UniqueMachineIdentifier);
                    diskPackage.SetValue(LicenseDiskPackage.Keys.RemainingOfflineUsages, MaxOfflineUsages.ToString());

                    OnlineValidationRequired = false;

                    Log.Licensing.Info($"Online validation successful - reset offline usage counter to {MaxOfflineUsages} and updated all timestamps");
                    break;
                }
                catch (Exception ex) when ((ex is IOException || ex is UnauthorizedAccessException) && i < MaxRetries - 1)
                {
                    Log.Licensing.Debug($"Retrying UpdateLastSuccessfulOnlineCheck (attempt {i + 1}/{MaxRetries})");
                    Thread.Sleep(100);
                }
                catch (Exception innerEx) when (innerEx is IOException || innerEx is UnauthorizedAccessException)
                {
                    Log.Licensing.Warn(innerEx, "Failed to update timestamps during online check after multiple retries");
                    break;
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Failed to update timestamps during online check");
                    break;
                }
            }
        }

        /// <summary>
        /// Main validity decision, and it has side effects: it may start a background check,
        /// consume an offline usage, write timestamps and set OnlineValidationRequired for
        /// GetLicenseState. Checks run in this order: tampering, the offline limit, whether an
        /// online check is due, the release-history guard, then the license contents. A loaded
        /// server response has the last word.
        /// </summary>
        public bool IsValid()
        {
            if (DetectTimeTampering())
            {
                Log.Licensing.Warn("Time tampering detected - license invalid");
                if (IsLicenseServerKnownUnreachable)
                {
                    return false;
                }
                Log.Licensing.Info("Attempting to revalidate license");
                try
                {
                    // The check started here runs in the background, so the status tested next
                    // comes from the response already loaded from disk or from an earlier check.
                    StartRemoteCheck();

                    if (RemoteCheckResponse?.GetLicenseStatus() == LicenseStatus.LicenseValid)
                    {
                        Log.Licensing.Info("Valid remote response available - allowing license despite time discrepancy");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Licensing.Error(ex, "Error during recovery from time tampering detection");
                }
                return false;
            }

            // Failing the offline limit flags that the user must go online, before anything else
            // is evaluated.
            if (!EnforceOfflineUsageLimit())
            {
                OnlineValidationRequired = true;
                return false;
            }

            // When an online check is due, a loaded response is still accepted if SmartTime finds
            // it at most 14 days old and it was bound to this machine. The flag is set either way
            // so GetLicenseState can warn.
            if (RequiresOnlineCheck())
            {
                if (IsLicenseServerKnownUnreachable)
                {
                    Log.Licensing.Warn("Online verification required but the license server cannot be reached");
                    return false;
                }
                if (RemoteCheckResponse == null)
                {
                    Log.Licensing.Warn("Online verification required but no response available");
                    // With no response at all, the check is started and this call fails; a later
                    // call may see the result.
                    StartRemoteCheck();
                    return false;
                }

                using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
                {
                    var responseTimestampStr = diskPackage.GetValue(LicenseDiskPackage.Keys.ResponseTimestamp);
                    if (DateTime.TryParse(responseTimestampStr, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime responseTimestamp))
                    {
                        if (SmartTimeResult != null && (SmartTimeResult.SystemClockTime - responseTimestamp).TotalDays > 14)
                        {
                            Log.Licensing.Warn("Stored response is too old based on verified time");
                            return false;
                        }
                    }

                    var storedMachineId = diskPackage.GetValue(LicenseDiskPackage.Keys.MachineId);
                    if (storedMachineId != _uniqueMachineIdService.UniqueMachineIdentifier)
                    {
                        Log.Licensing.Warn("Machine binding validation failed");
                        return false;
                    }
                }

                OnlineValidationRequired = true;
            }

            // Configuration guard: a build whose version is missing from the release history
            // throws instead of returning invalid.
            if (!LicenseCheck.IsCurrentVersionInReleaseHistory(ProductInformation.Version))
            {
                throw new LicenseConfigurationException($"Current version ({ProductInformation.Version}) does not exist in the Productinformation class. " +
                                                        $"This is necessary in order to keep the offline license check in sync with the version numbers in use!");
            }

            // Licenses owned internally and having at least one activity skip the remaining
            // content checks.
            if (RemoteCheckResponse?.License.OwnerType == OwnerType.Internal && HasActivities())
            {
                return true;
            }
            // The first failing check ends evaluation. HasLicenseExpired also copies the
            // response's expiry into LicenseInformation as a side effect.
            if (!HasInstalledLicense() ||
                !IsProductSupported() ||
                HasLicenseExpired() ||
                HasNewerVersionThanLicenseAllows() ||
                !HasActivities())
            {
                return false;
            }

            // With only the local key and no server response, passing the content checks is
            // enough.
            if (RemoteCheckResponse == null)
            {
                UpdateLastUsageTimestamp();
                return true;
            }

            // With a response loaded, its status decides even after every local check has passed.
            return RemoteCheckResponse.GetLicenseStatus() == LicenseStatus.LicenseValid;
        }

        /// <summary>
        /// Decides whether this build is newer than the license's update plan allows. A response
        /// that names a current version returns false outright. Otherwise the latest eligible
        /// version from the response is compared on major and minor only.
        /// </summary>
        public bool HasNewerVersionThanLicenseAllows()
        {
            var remoteCheckResponse = RemoteCheckResponse;
            Version currentApplicationVersion = ProductInformation.Version;

            if (remoteCheckResponse?.Versions.Current != null)
            {
                // Running the latest or newer minor version of the major version.
                return false;
            }

            var license = LicenseInformation;
            var latestEligibleVersion = remoteCheckResponse?.Versions.LatestEligible.VersionWrapper;
            if (latestEligibleVersion != null)
            {
                // Dropping build and revision means patch releases never exceed the eligible
                // version. Example: app 5.3.2 against eligible 5.3.0 compares 5.3 with 5.3 and is
                // allowed, while app 5.4.0 compares 5.4 with 5.3 and returns true.
                currentApplicationVersion = new Version(currentApplicationVersion.Major, currentApplicationVersion.Minor);
                latestEligibleVersion = new Version(latestEligibleVersion.Major, latestEligibleVersion.Minor);
                if (currentApplicationVersion > latestEligibleVersion)
                {
                    return true;
                }
            }
            else
            {
                Log.Licensing.Debug(
                    "No online response received or previously stored. Falling back to hard coded release date history.");
                // Backup check in case there's no remote check response available.
                var currentVersionInReleaseHistory =
                    LicenseCheck.IsCurrentVersionInReleaseHistory(currentApplicationVersion);
                var updatePlanValid =
                    LicenseCheck.IsUpdatePlanValidForCurrentVersion(currentApplicationVersion, license);
                if (currentVersionInReleaseHistory && updatePlanValid)
                {
                    return true;
                }

                var message =
                    $"Could not find current application version [{currentApplicationVersion}] in " +
                    $"{nameof(ProductInformation)}.{nameof(ProductInformation.ReleaseDateHistory)}: {currentVersionInReleaseHistory}. " +
                    $"Is the Update plan valid for this license: {updatePlanValid}. " +
                    $"Crashing application intentionally to make sure this doesn't pass testing before releasing a new version.";

                Log.Licensing.Error(message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the feature-flag model enables at least one ActivityEnum value for the current
        /// license.
        /// </summary>
        public bool HasActivities()
        {
            return Enum.GetValues<ActivityEnum>()
                .Any(activity => _activityFlagsModel.CheckActivityFeatureFlag(LicenseInformation, activity));
        }

        /// <summary>
        /// Server verification code 202 marks a license registered to another machine; without a
        /// response this is false.
        /// </summary>
        public bool IsLicenseRegisteredOnAnotherComputer() => RemoteCheckResponse?.License.VerificationCode == 202;

        /// <summary>
        /// Set to true by IsValid, cleared by UpdateLastSuccessfulOnlineCheck and read by
        /// GetLicenseState.
        /// </summary>
        public bool OnlineValidationRequired { get; set; }

        /// <summary>
        /// Reloads the license from the disk package. A key that fails verification leaves
        /// LicenseInformation unchanged. A stored server response is used only when it was saved
        /// for this machine's ID; otherwise it is deleted so it can't be reused. LicenseChanged is
        /// raised even when reading fails.
        /// </summary>
        private void UpdateLicensingFromFiles()
        {
            try
            {
                using var diskPackage = new LicenseDiskPackage(_applicationPaths);
                VerifyLicense(diskPackage.LicenseKey, out EncryptedLicense? verifiedLicense);

                if (verifiedLicense != null)
                {
                    // Product info embedded in the verified key becomes a fresh license object,
                    // and the key itself is kept on it.
                    var result = LicenseProductInfoDecoder.DecodeProductInfo(verifiedLicense.ProductInfo);
                    result.LicenseKey = verifiedLicense.LicenseKey;
                    LicenseInformation = result;
                }

                var tempResponseXml = diskPackage.ResponseXml;
                if (tempResponseXml != null)
                {
                    var tempResponse = RemoteLicenseService.ParseResponse(tempResponseXml, true);
                    var storedMachineId = diskPackage.GetValue(LicenseDiskPackage.Keys.MachineId);
                    if (storedMachineId == _uniqueMachineIdService.UniqueMachineIdentifier)
                    {
                        RemoteVerificationState = RemoteVerificationStateEnum.UsingStoredResponse;
                        _remoteCheckResult = new ValidateLicenseRemoteResult(tempResponse, tempResponseXml);
                        // Overlays the stored server fields onto the license just decoded from the
                        // key.
                        UpdateLicenseInfoFromServerResponse();
                    }
                    else
                    {
                        Log.Licensing.Warn("Stored license response was for a different machine");
                        diskPackage.ResponseXml = null; // Discard mismatched response
                    }
                }
            }
            catch (Exception e)
            {
                Log.Licensing.Error(e, "Error reading license from file.");
            }

            RaiseLicenseChanged();
        }

        /// <summary>
        /// Copies server fields into the current LicenseInformation object in place, so anyone
        /// holding that object sees the change. Features and application version are replaced only
        /// when the response carries them. Missing expiry dates fall back to the same far-future
        /// value HasLicenseExpired uses.
        /// </summary>
        private void UpdateLicenseInfoFromServerResponse()
        {
            MotionCatalystLicense result = LicenseInformation;
            Response? response = RemoteCheckResponse;
            if (response == null)
            {
                Log.Licensing.Warn("Bug? No remote response available.");
                return;
            }

            result.OwnerEmail = response.License.Email;
            if (response.Versions.LatestEligible != null)
                result.ApplicationVersion = response.Versions.LatestEligible.Version;
            if (response.License?.FeatureFlags?.Features != null)
                result.Features = response.License.FeatureFlags.Features;
            result.LicenseExpires = response.License?.LicenseExpireWrapper?.UtcDateTime ?? new DateTime(2099, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            result.UpdateExpires = response.License?.UpdatesExpireWrapper?.UtcDateTime ?? new DateTime(2099, 01, 01, 0, 0, 0, DateTimeKind.Utc);
        }

        /// <summary>
        /// Checks a key against the provider's decryption parameters. The key is normalized first:
        /// null becomes empty, newlines are removed and whitespace is trimmed. Status is
        /// LicenseValid only when the provider returns a license, so a valid result always comes
        /// with a non-null verifiedLicense. Decoding errors and any other exception also give
        /// LicenseInvalid, with different messages, and leave verifiedLicense null.
        /// </summary>
        private LicenseVerification VerifyLicense(string licenseKey,out EncryptedLicense? verifiedLicense)
        {
            try
            {
                licenseKey ??= string.Empty;
                licenseKey = licenseKey.ReplaceNewlines().Trim(); // Sometimes the license key is split into a multiline, so remove newlines
                verifiedLicense = _licenseProvider.ValidateLicenseKey(_telnoRenLicenseDecryption.ParametersXml, licenseKey);
                if (verifiedLicense == null)
                {
                    var failureResult = new LicenseVerification
                    {
                        Status = LicenseStatus.LicenseInvalid,
                        Message = "Failed to open license or license is invalid"
                    };
                    if (!string.IsNullOrEmpty(licenseKey))
                    {
                        // Log only when there's a actually a license key as this might happen when 
                        // a trial has been requested. (Won't work for reinstalled machines.)
                        Log.Licensing.Error(new Exception(failureResult.Message), "License key could not be validated");
                    }
                    return failureResult;
                }

                return new LicenseVerification
                {
                    Status = LicenseStatus.LicenseValid,
                    Message = "License valid."
                };
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                // Indicating the user pasted a license key that doesn't match any license - but less dramatic
                // than with the word "Failed" in the logging and without crashing the app? :)
                Log.Licensing.Warn(ex, "License key could not be decoded");
                verifiedLicense = null;
                return new LicenseVerification {Status = LicenseStatus.LicenseInvalid, Message = "License key is not valid"};
            }
            catch (Exception e)
            {
                Log.Licensing.Error(e, "Failed");
            }
            verifiedLicense = null;
            return new LicenseVerification {Status = LicenseStatus.LicenseInvalid, Message = "Failed to read from license file"};
        }

        /// <summary>
        /// Raised by VerifyLicenseRemote to report progress: Started before the server call,
        /// Completed after a response is stored, and a failure value otherwise.
        /// </summary>
        public event Action<RemoteCheckEventType>? RemoteCheckEvent;
        public enum RemoteCheckEventType
        {
            Started,
            Completed,
            FailedNoInternet,
            FailedServerNotFound,
            Failed,
        }

        /// <summary>
        /// Body of the background check. It refuses to contact the server when the clock looks
        /// tampered, recording why on disk, or when the stored key doesn't verify. Otherwise it
        /// calls the server, stores the response with the machine ID and a timestamp, feeds the
        /// server time to the time helper and overlays the response on LicenseInformation. If no
        /// response was obtained, the stored one is loaded instead. A license type of None returns
        /// before any event or notification.
        /// </summary>
        private async Task VerifyLicenseRemote(CancellationToken token)
        {
            if (LicenseInformation.Type == LicenseType.None)
            {
                Log.Licensing.Warn("No installed license was found - remote check not required");
                return;
            }

            Log.Licensing.Info("Checking license with server.");
            try
            {
                IsRemoteVerificationActive = true;
                // insideRemoteCheck stops this call from starting another check, and lets a clock
                // discrepancy be forgiven even when the server was previously unreachable.
                if (DetectTimeTampering(insideRemoteCheck: true))
                {
                    Log.Licensing.Warn("Time tampering detected during remote check - aborting");
                    try
                    {
                        using var diskPackage = new LicenseDiskPackage(_applicationPaths);
                        diskPackage.SetValue(LicenseDiskPackage.Keys.LastFailedCheckReason, "TimeTampering");
                        var timestamp = _timeHelper.GetSmartTime().SystemClockTime;
                        diskPackage.SetValue(LicenseDiskPackage.Keys.LastFailedCheckTime, timestamp.ToString("O"));
                    }
                    catch (Exception ex)
                    {
                        Log.Licensing.Error(ex, "Failed to record license check failure");
                    }
                    RemoteCheckEvent?.Invoke(RemoteCheckEventType.Failed);
                    return;
                }

                LicenseVerification verifyResult;
                EncryptedLicense? encryptedLicense;
                using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
                {
                    verifyResult = VerifyLicense(diskPackage.LicenseKey, out encryptedLicense);
                }

                if (verifyResult.Status != LicenseStatus.LicenseValid)
                {
                    Log.Licensing.Warn($"License verification failed: {verifyResult.Message}");
                    // Caught by the general handler below, which raises Failed.
                    throw new LicenseVerificationException("Invalid license").AddData(verifyResult);
                }

                if (encryptedLicense == null)
                {
                    Log.Licensing.Warn("License is null after verification");
                    RemoteCheckEvent?.Invoke(RemoteCheckEventType.Failed);
                    return;
                }

                RemoteCheckEvent?.Invoke(RemoteCheckEventType.Started);

                ValidateLicenseRemoteResult? remoteResult = null;
                try
                {
                    // Cancellation is observed only before the server call and before the disk
                    // write; the call itself receives no token.
                    token.ThrowIfCancellationRequested();
                    remoteResult = await _remoteLicenseService.ValidateLicenseRemote(encryptedLicense, _includeBetasInNewVersionCheck);
                    if (remoteResult == null)
                    {
                        // A null result skips the rest. The finally block then loads the stored
                        // response if none is loaded yet.
                        return;
                    }

                    var response = remoteResult.Content;
                    RemoteVerificationState = RemoteVerificationStateEnum.ReceivedResponse;
                    _remoteCheckResult = remoteResult;
                    if (response != null)
                    {
                        // Reachability is marked before the status is evaluated, so
                        // HasLicenseServerAnswered is true even for a rejecting answer.
                        _licenseServerReachability = LicenseServerReachability.Reached;
                    }

                    LogRemoteCheckResponse(response);

                    if (response.GetLicenseStatus() == LicenseStatus.LicenseValid)
                    {
                        // Only a valid answer resets the offline counter and timestamps.
                        UpdateLastSuccessfulOnlineCheck();
                    }

                    if (response.Versions.CanUpgrade)
                    {
                        Log.Licensing.Info($"Newer version available. Can upgrade from {ProductInformation.LongVersion} to {response.Versions.LatestEligible!.VersionWrapper} ({response.Versions.LatestEligible.ReleaseType}).");
                    }
                    else if (response.Versions.NewVersionAvailable)
                    {
                        Log.Licensing.Info($"Newer version available, but license too old to upgrade from {ProductInformation.LongVersion} to {response.Versions.Latest!.VersionWrapper} ({response.Versions.Latest.ReleaseType}).");
                    }
                    else
                    {
                        Log.Licensing.Info("Running latest version.");
                    }

                    var verifiedTime = response.UTCTime;
                    Log.General.Info($"Updating verified time to {verifiedTime} from license server");
                    // The server's UTC time becomes the helper's verified time, which later
                    // SmartTime readings compare the local clock against.
                    _timeHelper.UpdateVerifiedTime(verifiedTime);

                    token.ThrowIfCancellationRequested();
                    using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
                    {
                        diskPackage.ResponseXml = remoteResult.ContentXml;
                        diskPackage.SetValue(LicenseDiskPackage.Keys.MachineId, _uniqueMachineIdService.UniqueMachineIdentifier);
                        // Uses the local UTC clock, unlike UpdateLastSuccessfulOnlineCheck, which
                        // prefers the server time.
                        diskPackage.SetValue(LicenseDiskPackage.Keys.ResponseTimestamp, DateTime.UtcNow.ToString("O"));
                    }

                    UpdateLicenseInfoFromServerResponse();
                    RaiseLicenseChanged();

                    RemoteCheckEvent?.Invoke(RemoteCheckEventType.Completed);
                }
                finally
                {
                    // Runs on success and failure alike. If no response is loaded after the call,
                    // the stored XML is parsed so the queries still have data. A cancellation
                    // request throws before the disk is read.
                    if (RemoteCheckResponse == null)
                    {
                        token.ThrowIfCancellationRequested();
                        using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
                        {
                            try
                            {
                                var storedResponse = diskPackage.ResponseXml;
                                if (storedResponse != null)
                                {
                                    var parsedResponse = RemoteLicenseService.ParseResponse(storedResponse, true);
                                    _remoteCheckResult = new ValidateLicenseRemoteResult(parsedResponse, storedResponse!);
                                    RemoteVerificationState = RemoteVerificationStateEnum.UsingStoredResponse;
                                    Log.Licensing.Info("Using stored response.");
                                }
                                else
                                {
                                    Log.Licensing.Debug("No stored response available");
                                }
                            }
                            catch (Exception)
                            {
                                Log.Licensing.Error("Failed to read stored response.");
                            }
                        }
                    }
                }
            }
            catch (FailedToGetRemoteLicenseResponseException e)
            {
                // A failure to get a response marks the server unreachable, which IsValid and
                // DetectTimeTampering then use to avoid starting further checks.
                _licenseServerReachability = LicenseServerReachability.Unreachable;
                bool connectedToInternet = IsConnectedToInternet();
                if (connectedToInternet)
                {
                    Log.Licensing.Warn(e, "Failed to reach license server, but the Internet is available. Server might be blocked or the service might be down.");
                    RemoteCheckEvent?.Invoke(RemoteCheckEventType.FailedNoInternet);
                }
                else
                {
                    Log.Licensing.Debug(e, "Failed to reach license server, the Internet is not available.");
                    RemoteCheckEvent?.Invoke(RemoteCheckEventType.FailedServerNotFound);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Don't treat cancellation as a failure
                throw;
            }
            catch (Exception e)
            {
                Log.Licensing.Error(e, "Failed");
                RemoteCheckEvent?.Invoke(RemoteCheckEventType.Failed);
            }
            finally
            {
                // Listeners are notified on every path past the license-type test, with whatever
                // response is loaded, which may still be null.
                IsRemoteVerificationActive = false;
                try
                {
                    RemoteVerificationChanged?.Invoke(RemoteCheckResponse!);
                }
                catch (Exception e)
                {
                    Log.Licensing.Error(e, "Error notifying listeners.");
                }
            }
        }

        /// <summary>
        /// Text for the server's verification code, used only in the debug log; codes outside the
        /// table give an empty string.
        /// </summary>
        private static string GetMessageFromValidationCode(int status)
        {
            return status switch
            {
                1 => "Call error: missing arguments",
                2 => "Remote error: unable to connect to DB server",
                3 => "Remote error: unable to select DB",
                4 => "Remote error: unable to perform query",

                101 => "License accepted, first time used.",
                102 => "License accepted.",
                103 => "Machine ID successfully changed.",

                201 => "License was not found.",
                202 => "License is registered on another computer.",
                203 => "License is banned.",
                204 => "License is not activated.",

                _ => string.Empty
            };
        }

        /// <summary>
        /// Warns only when the server asks for a notice and the expiry day count is not negative. A
        /// missing UpdatesExpire, or one whose year is past 2090, is treated as no expiry. Example:
        /// an UpdatesExpire in year 2099 returns false whatever the notify flag says.
        /// </summary>
        public bool IsLicenseAboutToExpire()
        {
            var remoteCheck = RemoteCheckResponse;
            if (remoteCheck == null)
            {
                return false;
            }
            var success = DateTime.TryParse(remoteCheck.License.UpdatesExpire, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var result);

            // Check if UpdatesExpire is null or the date is after 31.12.2090
            if (string.IsNullOrEmpty(remoteCheck.License.UpdatesExpire) || success && result.Year > 2090)
            {
                return false;
            }

            return remoteCheck.License.NotifyLicenseExpiresSoon && remoteCheck.LicenseDaysToExpiration >= 0;
        }

        /// <summary>
        /// Without a response the lifted comparison is false, so no response means not expired.
        /// </summary>
        public bool HasUpdatesExpired() => RemoteCheckResponse?.UpdatesDaysToExpiration < 0;

        /// <summary>
        /// Needs a response, the server's notify flag and a non-negative day count, all three
        /// together.
        /// </summary>
        public bool IsUpdatesAboutToExpire()
        {
            var remoteCheckResponse = RemoteCheckResponse;
            return remoteCheckResponse != null && (remoteCheckResponse.License.NotifyUpdatesExpiresSoon &&
                remoteCheckResponse.UpdatesDaysToExpiration >= 0);
        }

        public bool IsNewVersionAvailable() => RemoteCheckResponse?.Versions.NewVersionAvailable == true;

        public bool CanUpgrade() => RemoteCheckResponse?.Versions.CanUpgrade == true;

        /// <summary>
        /// True only when a response exists and reports LicenseInvalid.
        /// </summary>
        public bool IsResponseError()
        {
            var remoteCheck = RemoteCheckResponse;
            return remoteCheck != null && remoteCheck.GetLicenseStatus() == LicenseStatus.LicenseInvalid;
        }

        /// <summary>
        /// A machine without an installed license counts as trial. Otherwise the response's trial
        /// flag decides, and no response means not trial.
        /// </summary>
        public bool IsTrial()
        {
            return !HasInstalledLicense() ? true : RemoteCheckResponse?.License.IsTrial == true;
        }

        /// <summary>
        /// Prefers the server's product list. Without a response it tests the product flags decoded
        /// from the local key.
        /// </summary>
        public bool IsProductSupported()
        {
            var remoteCheckResponse = RemoteCheckResponse;
            if (remoteCheckResponse == null)
            {
                var license = LicenseInformation;
                return license.Products.IsFlagSet(_productType);
            }

            return remoteCheckResponse.License.Products.Products.Contains(_productType);
        }

        /// <summary>
        /// Maps a license service's state to the single most important warning. Order matters:
        /// internal licenses with activities never warn, followed by missing license, another
        /// machine, pending online validation, expiry, trial handling, product, activities,
        /// version, upcoming expiries, expired updates, IsValid and finally a rejecting response.
        /// IsValid runs near the end, so reaching it can start a remote check and write to the disk
        /// package.
        /// </summary>
        public static LicenseInfoStatesEnum GetLicenseState(ILicenseService licenseService)
        {
            if (licenseService.RemoteCheckResponse?.License.OwnerType == OwnerType.Internal && licenseService.HasActivities())
            {
                Log.Licensing.Debug("Skip error handling for internal license.");
                return LicenseInfoStatesEnum.NoWarning;
            }

            if (licenseService.LicenseInformation.Type == LicenseType.None)
            {
                return LicenseInfoStatesEnum.WarnNoLicenseInstalled;
            }
            if (licenseService.IsLicenseRegisteredOnAnotherComputer())
            {
                Log.Licensing.Warn("License is registered on another computer.");
                return LicenseInfoStatesEnum.WarnInvalidLicense;
            }
            // While validation is pending, an unexpired license shows the unreachable-server
            // warning until the server answers. After that, or once expired, it shows the expired
            // state.
            if (licenseService.OnlineValidationRequired)
            {
                if (!licenseService.HasLicenseServerAnswered && !licenseService.HasLicenseExpired())
                {
                    Log.Licensing.Warn("An online license check is needed, but the license server has not answered.");
                    return LicenseInfoStatesEnum.WarnLicenseServerUnreachable;
                }
                return LicenseInfoStatesEnum.WarnLicenseExpiredState;
            }
            if (licenseService.HasLicenseExpired())
            {
                Log.Licensing.Warn("License is expired.");
                return LicenseInfoStatesEnum.WarnLicenseExpiredState;
            }
            // Trials skip all later checks, but a server verification code above 200, such as 202
            // for another machine, still marks them invalid.
            if (licenseService.IsTrial())
            {
                Log.Licensing.Debug("Skip error handling for trial license.");
                if (licenseService.RemoteCheckResponse?.License.VerificationCode > 200)
                {
                    return LicenseInfoStatesEnum.WarnInvalidLicense;
                }
                return LicenseInfoStatesEnum.NoWarning;
            }

            licenseService.IsNewVersionAvailable();

            if (!licenseService.IsProductSupported())
            {
                Log.Licensing.Warn("Product is not supported.");
                return LicenseInfoStatesEnum.WarnProductNotSupported;
            }
            if (!licenseService.HasActivities())
            {
                Log.Licensing.Warn("License has no activities.");
                return LicenseInfoStatesEnum.WarnLicenseWithoutActivities;
            }
            if (licenseService.HasNewerVersionThanLicenseAllows())
            {
                Log.Licensing.Warn("Running newer version than license allows.");
                return LicenseInfoStatesEnum.WarnIllegalVersionState;
            }
            if (licenseService.IsLicenseAboutToExpire())
            {
                Log.Licensing.Warn("License is about to expire.");
                return LicenseInfoStatesEnum.WarnLicenseSoonExpireState;
            }
            if (licenseService.IsUpdatesAboutToExpire())
            {
                Log.Licensing.Warn("License update plan is about to expire.");
                return LicenseInfoStatesEnum.WarnUpdatesSoonExpireState;
            }
            if (licenseService.HasUpdatesExpired())
            {
                Log.Licensing.Warn("License update plan is expired.");
                return LicenseInfoStatesEnum.WarnUpdatesExpiredState;
            }
            if (!licenseService.IsValid())
            {
                Log.Licensing.Warn("License is not valid.");
                return LicenseInfoStatesEnum.WarnInvalidLicense;
            }
            if (licenseService.IsResponseError())
            {
                Log.Licensing.Warn("Error in license validation response from server.");
                return LicenseInfoStatesEnum.WarnInvalidLicense;
            }

            Log.Licensing.Info("License is OK.");
            return LicenseInfoStatesEnum.NoWarning;
        }

        /// <summary>
        /// Debug-only dump of a response. A null response, license or versions is logged and
        /// skipped.
        /// </summary>
        private static void LogRemoteCheckResponse(Response response)
        {
            if (response == null)
            {
                Log.Licensing.Debug("Response is null");
                return;
            }

            var license = response.License;
            var versions = response.Versions;

            if (license == null || versions == null)
            {
                Log.Licensing.Debug("Response license or versions is null");
                return;
            }

            string products = license.Products?.Products != null
                ? string.Join(", ", license.Products.Products)
                : "none";

            Log.Licensing.Debug($"License validation response:\r\n" +
                              $"Validation: {response.GetLicenseStatus()} ({license.VerificationCode})\r\n" +
                              $"Verification: {GetMessageFromValidationCode(response.License.VerificationCode)}\r\n" +
                              $"License expires: {license.LicenseExpire}\r\n" +
                              $"Updates expire: {license.UpdatesExpire}\r\n" +
                              $"Products: {products}\r\n" +
                              $"Latest eligible version: {versions.LatestEligible?.Version} ({versions.LatestEligible?.ReleaseType})\r\n" +
                              $"Latest available version: {versions.Latest?.Version} ({versions.Latest?.ReleaseType})\r\n" +
                              $"Can upgrade: {versions.CanUpgrade}\r\n");
        }

        /// <summary>
        /// Installs the key only if it verifies, then notifies LicenseVerificationChanged with the
        /// result whether or not it was installed. InstallLicense reads the license only when the
        /// status is LicenseValid, and VerifyLicense returns that status only with a non-null
        /// license.
        /// </summary>
        public bool VerifyAndInstallLicenseKey(string licenseKey)
        {
            var verification = VerifyLicense(licenseKey, out EncryptedLicense? encryptedLicense);
            var result = InstallLicense(verification, encryptedLicense!);
            RaiseLicenseVerificationChanged(verification);
            return result;
        }

        public event Action<LicenseVerification>? LicenseVerificationChanged;

        /// <summary>
        /// Saves the trimmed key, reloads from disk (raising LicenseChanged), starts a remote check
        /// and applies the branding defaults of the reloaded license. A verification that is not
        /// valid changes nothing and returns false.
        /// </summary>
        private bool InstallLicense(LicenseVerification verification, EncryptedLicense encryptedLicense)
        {
            if (verification.Status == LicenseStatus.LicenseValid)
            {
                using (var diskPackage = new LicenseDiskPackage(_applicationPaths))
                {
                    diskPackage.LicenseKey = encryptedLicense.LicenseKey.Trim();
                }
                UpdateLicensingFromFiles();

                StartRemoteCheck();
                _settingsModel.SetDefaultSettingsForBranding(LicenseInformation.Branding);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used only to choose which failure event follows an unreachable server.
        /// </summary>
        private bool IsConnectedToInternet()
        {
            return _networkConnectivity.IsConnectedToInternet();
        }
    }
}
