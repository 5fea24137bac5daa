/*
 * Reads and writes settings on one Spinnaker camera: saving and loading user sets, factory reset,
 * gamma defaults and persistent GigE IP settings. Setting lookups are observables built on the
 * shared open-scope stream, so they re-evaluate whenever the camera opens or closes. When a
 * user-set load fails, a brief begin and end acquisition is run before retrying. If that
 * acquisition cannot confirm the transport stopped and the SDK did not own the buffers, the camera
 * is quarantined, and LoadUserSettings then reports AcquisitionStopFailed instead of a generic
 * error.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MelraLin.Video.Spinnaker.Settings;
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using System;
using System.Linq;
using System.Reactive.Linq;
using IVideoSourceConfiguratorGenICam = MelraLin.Video.GenICam.IVideoSourceConfiguratorGenICam;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker
{
    public sealed class VideoSourceConfiguratorSpinnaker : IVideoSourceConfiguratorGenICam
    {
        private readonly IManagedCamera _camera;
        private readonly INonBlockingObservable<SpinnakerOpenScope?> _openScope;
        private readonly ISCLogger _logger;
        private readonly string _cameraId;

        internal VideoSourceConfiguratorSpinnaker(IManagedCamera camera, VideoSourceIdentifier vsi, INonBlockingObservable<SpinnakerOpenScope?> openScope)
        {
            _camera = camera ?? throw new ArgumentNullException(nameof(camera));
            _openScope = openScope ?? throw new ArgumentNullException(nameof(openScope));
            _logger = Log.Video.CreatePrefixedLogger(vsi.ToString()!);
            _cameraId = vsi.Identifier;
            // Emits true while a scope is open and false once it becomes null.
            IsOpen = openScope.Select(v => v != null);
        }

        public IObservable<bool> IsOpen { get; }

        public void SaveToCamera()
        {
            // Returns quietly when no user set exists or the scope has no camera.
            var scope = _openScope.Latest();
            EnumEntry? userSet = GetUserSet();
            if (userSet == null)
            {
                Log.Video.Error("Could not find User Set");
                return;
            }
            if (scope?.Camera != null)
            {
                try
                {
                    _logger.Info($"Saving {userSet!.DisplayName} to camera");
                    // Makes the chosen set the power-up default before selecting it and saving
                    // into it.
                    scope.Camera.UserSetDefault.Value = (EnumValue)userSet.Value;
                    scope.Camera.UserSetSelector.Value = (EnumValue)userSet.Value;
                    scope.Camera.UserSetSave.Execute();
                }
                catch (SpinnakerException e) when (e.Message.Contains("Node is not writable") ||
                    !scope.Camera.UserSetSave.IsWritable)
                {
                    _logger.Warn(e, $"Failed to save {userSet.DisplayName} to camera");
                    throw new VideoException("Failed to save user set to camera")
                        .AddData(scope.VideoSource, "openScope.VideoSource")
                        .AddData(userSet.DisplayName, "userSet.DisplayName")
                        .AddData(scope.Camera.UserSetSave.IsWritable, "openScope.Camera.UserSetSave.IsWritable");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Failed to save user set to camera");
                }
            }
        }

        public IObservable<T> GetSetting<T>(params string[] settingNames) where T : class, IGenICamNode
        {
            return _openScope
                .Select(v => settingNames.Contains("DeviceType") ? v?.Camera.GetTLDeviceNodeMap() : v?.NodeMap)
                .Select(v =>
                {
                    if (v == null)
                        return null;
                    // The names are tried in order and the first that wraps into a T wins. A
                    // missing, unsupported or wrongly typed node falls through to the next name,
                    // and only when every name fails does the observable error with
                    // GenICamNodeNotFoundException.
                    foreach (var settingName in settingNames)
                    {
                        try
                        {
                            var node = v[settingName];
                            if (node == null)
                                continue;
                            var result = SettingsNodeBase.Create(node);
                            if (result == null)
                                throw new GenICamNodeNotSupportedException(settingName);
                            if (result is not T nodeResult)
                                throw new GenICamNodeWrongTypeException(settingName).AddData("T", typeof(T).Name).AddData("nodeType", result.GetType().Name);
                            return nodeResult;
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    throw new GenICamNodeNotFoundException(settingNames);
                });
        }

        public void ResetSettings()
        {
            var scope = _openScope.Latest();
            if (scope == null)
                return;
            _logger.Info($"Resetting camera settings");
            var defaultSet = GetDefaultSet();
            var userSet = GetUserSet();
            // Does nothing when either the default set or the user set is missing.
            if (defaultSet != null && userSet != null)
            {
                _logger.Info($"Loading user set: {defaultSet.DisplayName}");
                try
                {
                    // Passes two steps to SpinnakerFactoryReset.Run: the first selects and loads
                    // the default set, and the second selects the user set and saves into it.
                    SpinnakerFactoryReset.Run(
                        scope.NodeMap,
                        () =>
                        {
                            _camera.UserSetSelector.Value = (EnumValue)defaultSet.Value;
                            // Invalidating both nodes drops cached GenApi state, so the load acts
                            // on the newly selected set.
                            _camera.UserSetSelector.Invalidate();
                            _camera.UserSetLoad.Invalidate();
                            _camera.UserSetLoad.Execute();
                        },
                        () =>
                        {
                            _camera.UserSetSelector.Value = (EnumValue)userSet.Value;
                            _camera.UserSetSave.Execute();
                        },
                        _logger);
                }
                catch (Exception ex)
                {
                    throw new VideoException($"Failed to reset settings", ex);
                }
            }
        }

        public void ApplyGammaDefaults()
        {
            var scope = _openScope.Latest();
            if (scope == null)
                return;

            try
            {
                // Disable hardware gamma correction if available
                if (_camera.GammaEnable.IsWritable)
                {
                    _camera.GammaEnable.Value = false;
                    _logger.Info("Camera gamma disabled");
                }

                // Set gamma to 1.0 (linear) as fallback
                if (_camera.Gamma.IsWritable)
                {
                    _camera.Gamma.Value = 1.0;
                    _logger.Info("Camera gamma value set to 1.0");
                }
            }
            catch (SpinnakerException ex)
            {
                // Gamma control may not be available on this camera
                _logger.Warn(ex, "Failed to apply gamma defaults - camera may not support gamma control");
            }
        }

        public void TrySetPersistentIpSettings()
        {
            try
            {
                // Only GigE Vision devices have persistent IP nodes; other device types return at
                // once.
                if (_camera.TLDevice.DeviceType.Value.Int != (int)DeviceType_Value.GigEVision)
                {
                    // Not a GigE camera
                    return;
                }

                // When the persistent address node cannot be both read and written, persistent IP
                // configuration is switched on and DHCP off.
                if (!_camera.GevPersistentIPAddress.IsReadable
                    || !_camera.GevPersistentIPAddress.IsWritable)
                {
                    _camera.GevCurrentIPConfigurationPersistentIP.Value = true;
                    _camera.GevCurrentIPConfigurationDHCP.Value = false;
                }

                // No need to push the IP config to the camera since it is already configured as expected.
                if (_camera.GevPersistentIPAddress.Value == _camera.GevCurrentIPAddress.Value
                    && _camera.GevPersistentSubnetMask.Value == _camera.GevCurrentSubnetMask.Value
                    && _camera.GevCurrentIPConfigurationPersistentIP.Value)
                {
                    return;
                }


                // Copies the live address, mask and gateway into the persistent fields, which only
                // take lasting effect once the user set is saved.
                _camera.GevPersistentIPAddress.Value = _camera.GevCurrentIPAddress.Value;
                _camera.GevPersistentSubnetMask.Value = _camera.GevCurrentSubnetMask.Value;
                _camera.GevPersistentDefaultGateway.Value = _camera.GevCurrentDefaultGateway.Value;

                if (_camera.UserSetSave.IsWritable)
                {
                    SaveToCamera();
                }
                else
                {
                    Log.Collect.Info($"Failed to save user set to camera while changing persistent IP settings.");
                }
            }
            catch (SpinnakerException ex)
            {
                _logger.Warn(ex);
            }
        }

        private EnumEntry? GetDefaultSet()
        {
            // Picks the first selector entry whose symbolic name contains Default.
            return _camera.UserSetSelector.Entries.FirstOrDefault(v => v.Symbolic.Contains("Default"));
        }

        public void LoadUserSettings()
        {
            try
            {
                var userSet = GetUserSet();
                if (userSet != null)
                {
                    _logger.Info($"Loading user set: {userSet!.DisplayName}");
                    _camera.UserSetSelector.Value = (EnumValue)userSet.Value;
                    _camera.UserSetSelector.Invalidate();
                    _camera.UserSetLoad.Invalidate();
                    try
                    {
                        // A failed load here triggers one retry after a brief acquisition. Any
                        // exception from that retry goes to the outer catch below.
                        _camera.UserSetLoad.Execute();
                    }
                    catch (SpinnakerException ex)
                    {
                        _logger.Info($"Start Acquisition and retry due an exception {ex.Message}");
                        RetryUserSetLoadThroughAcquisition();
                    }
                }
            }
            catch (Exception ex)
            {
                // RunSettingsRecoveryAcquisition may have quarantined the camera; in that case the
                // error is reported as AcquisitionStopFailed.
                if (SpinnakerCameraQuarantine.IsQuarantined(_cameraId))
                {
                    throw new VideoExceptionSpinnaker(
                        VideoErrorEnum.AcquisitionStopFailed,
                        "Failed to load user set from camera and could not confirm the camera transport had stopped",
                        ex);
                }

                throw new VideoException("Failed to load user set from camera", ex);
            }
        }

        internal void RetryUserSetLoadThroughAcquisition()
        {
            RunSettingsRecoveryAcquisition();
            _camera.UserSetLoad.Execute();
        }

        internal void RunSettingsRecoveryAcquisition()
        {
            bool bufferOwnershipWasGiven = false;
            bool acquisitionStarted = false;
            bool acquisitionStopped = false;

            try
            {
                try
                {
                    // The SDK is given ownership of the stream buffers so the brief acquisition
                    // does not stream into application buffers. If this fails, the run continues
                    // but will quarantine on an unconfirmed stop.
                    _camera.SetBufferOwnership(BufferOwnership.BUFFER_OWNERSHIP_SYSTEM);
                    bufferOwnershipWasGiven = true;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Failed to give buffer ownership to the SDK before the settings recovery acquisition");
                }

                if (bufferOwnershipWasGiven)
                {
                    // A null stream node map passes null to SetBriefAcquisitionBufferCount.
                    SpinnakerZeroCopyBufferPool.SetBriefAcquisitionBufferCount(_camera.GetTLStreamNodeMap()
                        ?.GetNode<IInteger>("StreamBufferCountManual"));
                }

                // Set before BeginAcquisition so that a throw inside it still counts as a possibly
                // started acquisition.
                acquisitionStarted = true;
                _camera.BeginAcquisition();
                _camera.EndAcquisition();
                acquisitionStopped = true;
            }
            catch
            {
                // One more EndAcquisition is tried before rethrowing, and a failure there is only
                // logged so the original exception survives.
                if (SpinnakerZeroCopyBufferPool.TransportStopUnproven(acquisitionStarted, acquisitionStopped))
                {
                    try
                    {
                        _camera.EndAcquisition();
                        acquisitionStopped = true;
                    }
                    catch (Exception cleanupFailure)
                    {
                        _logger.Warn(cleanupFailure, "Failed to stop the settings recovery acquisition");
                    }
                }

                throw;
            }
            finally
            {
                // Runs on both success and failure. An unconfirmed stop is tolerated with a
                // warning when the SDK owned the buffers; otherwise the camera is quarantined
                // under its identifier.
                if (SpinnakerZeroCopyBufferPool.TransportStopUnproven(acquisitionStarted, acquisitionStopped))
                {
                    if (bufferOwnershipWasGiven)
                    {
                        _logger.Warn("The settings recovery acquisition could not confirm the camera transport had stopped. " +
                            "The camera stays in service because the SDK owned the buffers it could stream into");
                    }
                    else
                    {
                        SpinnakerCameraQuarantine.Quarantine(
                            _cameraId,
                            "loading the camera settings could not confirm the camera transport had stopped",
                            _camera);
                    }
                }
            }
        }

        private EnumEntry? GetUserSet()
        {
            // Prefers the first entry whose symbolic name contains User and the character 0, then
            // one with User and 1. For entries Default, UserSet1 and UserSet2, the first pass
            // finds nothing and the second returns UserSet1. A null selector or entry list yields
            // null.
            return _camera.UserSetSelector?.Entries?.FirstOrDefault(v => v.Symbolic.Contains("User") && v.Symbolic.Contains('0')) ??
                _camera.UserSetSelector?.Entries?.FirstOrDefault(v => v.Symbolic.Contains("User") && v.Symbolic.Contains('1'));
        }
    }
}
