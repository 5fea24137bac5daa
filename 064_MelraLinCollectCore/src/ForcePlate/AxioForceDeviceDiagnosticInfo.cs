/*
 * Immutable record of a device's name, firmware version, NTP sync state with optional offset and
 * round-trip time, and timestamp source.
 */
using System;

namespace MelraLin.Collect.Core.ForcePlate
{
  public sealed record AxioForceDeviceDiagnosticInfo(
    string DeviceName,
    string FirmwareVersion,
    bool IsNtpSynced,
    TimeSpan? NtpOffset,
    TimeSpan? NtpRtt,
    string TimestampSource);
}
