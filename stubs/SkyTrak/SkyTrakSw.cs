// Stand-in for the SkyTrak SDK (SkyTrakSW native library and its managed wrapper,
// MelraLin.Collect.SkyTrak.SdkWrapper): the SDK session, its events and the data types it hands out.
// The native library is not present, so a discovery finds no device, and connecting to a box fails
// with RIPE_ERR_BOX_NOT_CONNECTED.
using System;
using System.Collections.Generic;

namespace MelraLin.Collect.SkyTrak.SdkWrapper
{
    public sealed class SkyTrakSw : IDisposable
    {
        private bool _discoveryPending;

        private SkyTrakSw()
        {
        }

        public static SkyTrakSw Create(STSWNetworkStateType networkState, STSWServerUrlMode serverUrlMode, int unused, string cacheDbPath,
            string applicationName, string platformName, string logDirectory, int logLevel) => new SkyTrakSw();

        public event Action<List<RIPECommBoxDataParamsType>>? OnDiscoverUpdated;
        public event Action<RIPEErrType>? OnDiscoverFail;
        public event Action? OnConnected;
        public event Action<RIPEErrType>? OnConnectFail;
        public event Action? OnDisconnected;
        public event Action? OnMMSUpdated;
        public event Action? OnShotStarted;
        public event Action<STSWShotParamsType>? OnShotEnded;
        public event Action? OnFailReadBoxMms;

        public STSWStateType WrapperState { get; private set; } = STSWStateType.STSW_STATE_IDLE;

        public bool IsConnected => false;

        public bool isMMSDataReady => false;

        public void Discover()
        {
            _discoveryPending = true;
            WrapperState = STSWStateType.STSW_STATE_DISCOVERING;
        }

        /// <summary>Delivers pending events: a discovery ends with an empty device list.</summary>
        public void Perform()
        {
            if (!_discoveryPending)
                return;
            _discoveryPending = false;
            WrapperState = STSWStateType.STSW_STATE_IDLE;
            OnDiscoverUpdated?.Invoke(new List<RIPECommBoxDataParamsType>());
        }

        public void BoxConnect(string boxName) =>
            throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, $"No SkyTrak box named '{boxName}' was found.");

        public void BoxDisconnect()
        {
        }

        public void BoxArm() => throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, "No SkyTrak box is connected.");

        public void BoxDisarm() => throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, "No SkyTrak box is connected.");

        public void BoxSetHandedness(RIPEBoxHandednessStateType handedness) =>
            throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, "No SkyTrak box is connected.");

        public void UpdateConnectedBoxMMSData() =>
            throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, "No SkyTrak box is connected.");

        public MmsData CopyConnectedBoxMMSData() =>
            throw new STSWRunTimeException(RIPEErrType.RIPE_ERR_BOX_NOT_CONNECTED, "No SkyTrak box is connected.");

        public void Dispose()
        {
        }
    }

    public sealed class MmsData : IDisposable
    {
        private readonly HashSet<STSWMMSFeatureFlagType> _enabledFeatures;

        public MmsData(IEnumerable<STSWMMSFeatureFlagType> enabledFeatures) => _enabledFeatures = new HashSet<STSWMMSFeatureFlagType>(enabledFeatures);

        public bool GetFeatureFlag(STSWMMSFeatureFlagType flag) => _enabledFeatures.Contains(flag);

        public void Dispose()
        {
        }
    }

    public class STSWRunTimeException : Exception
    {
        public RIPEErrType ErrorCode { get; }

        public STSWRunTimeException(RIPEErrType errCode, string message) : base(message) => ErrorCode = errCode;
    }

    public struct RIPECommBoxDataParamsType
    {
        public string boxName;
        public string boxIP;
    }

    public struct STSWSpeedParamsType
    {
        public double totalSpeed;
        public double totalSpeedConfidence;
        public double launchAngle;
        public double launchAngleConfidence;
        public double horizontalAngle;
        public double horizontalAngleConfidence;
    }

    public struct STSWSpinParamsType
    {
        public double totalSpin;
        public double backSpin;
        public double sideSpin;
        public double spinAxis;
        public double measurementConfidence;
    }

    public struct STSWSpeedFlightParamsType
    {
        public double flightDuration;
        public double carry;
        public double side;
    }

    public struct STSWShotParamsType
    {
        public STSWShotStatusType status;
        public STSWSpeedParamsType speedParams;
        public STSWSpinParamsType spinParams;
        public STSWSpeedFlightParamsType speedFlightParams;
    }

    public enum STSWShotStatusType
    {
        STSW_SHOT_ST_INVALID,
        STSW_SHOT_ST_VALID,
        STSW_SHOT_ST_PARTIAL,
    }

    public enum STSWStateType
    {
        STSW_STATE_IDLE,
        STSW_STATE_DISCOVERING,
        STSW_STATE_CONNECTING,
        STSW_STATE_CONNECTED,
    }

    public enum RIPEErrType
    {
        RIPE_ERR_NONE,
        RIPE_ERR_UNAVAILABLE,
        RIPE_ERR_BOX_NOT_CONNECTED,
    }

    public enum RIPEBoxHandednessStateType
    {
        eRIPEBoxStateRightHanded,
        eRIPEBoxStateLeftHanded,
    }

    public enum STSWMMSFeatureFlagType
    {
        Module_CoursePlay,
    }

    public enum STSWNetworkStateType
    {
        STSW_NETWORK_OFFLINE,
        STSW_NETWORK_VERIFIED_ONLINE,
    }

    public enum STSWServerUrlMode
    {
        STSW_SERVER_URL_PRODUCTION,
        STSW_SERVER_URL_TEST,
    }

    /// <summary>Tracker state names reported to the launch-monitor receiver.</summary>
    public static class TrackerStates
    {
        public const string Tracking = "Tracking";
        public const string TrackComplete = "TrackComplete";
        public const string TrackIsInvalid = "TrackIsInvalid";
    }
}
