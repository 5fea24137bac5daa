/*
 * Clock synchronization modes; NtpSync, value 2, is the only member not marked obsolete.
 */
namespace MotionCatalyst.Settings.Hardware;

public enum AxioForceClockSyncMode
{
    [Obsolete("Use NtpSync instead. ArrivalTicks is read as NtpSync.")]
    ArrivalTicks,
    [Obsolete("Use NtpSync instead. HardwareTimestamp is read as NtpSync.")]
    HardwareTimestamp,
    NtpSync,
}
