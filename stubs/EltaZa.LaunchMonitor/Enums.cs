// Stand-in for the EltaZa launch-monitor SDK: its enumerations, with the members the callers use.
namespace EltaZa.LaunchMonitor
{
    public enum State
    {
        Disconnected,
        NotReady
    }

    public enum ShotType
    {
        BallHit,
        Invalid
    }

    public enum PowerState
    {
        Active,
        ConservingPower
    }

    public enum ConfigurationId
    {
        Tracking,
        Location,
        NormalizationEnabled,
        IndoorBallType,
        OutdoorBallType
    }

    public enum Location
    {
        OutdoorLeftHand,
        OutdoorRightHand,
        IndoorLeftHand,
        IndoorRightHand,
        MonitorLeftHand,
        MonitorRightHand
    }

    public enum BallType
    {
        Rubber,
        RcnBall,
        Urethane
    }

    public enum BatteryStatus
    {
        Normal,
        Low,
        Critical,
        ChargeWarning,
        ChargeError
    }
}
