namespace MelraLin.Win32;

/// <summary>
/// The machine's power source, from the Windows power status.
/// </summary>
public static class SystemPower
{
    /// <summary>
    /// True when the machine runs on mains power: the AC line is online, or Windows reports it as unknown (nothing to
    /// run down). False on battery or backup power, and where the power status cannot be read.
    /// </summary>
    public static bool ACPowerPluggedIn()
    {
        if (!OperatingSystem.IsWindows() || !Vanara.PInvoke.Kernel32.GetSystemPowerStatus(out var status))
            return false;

        return status.ACLineStatus != Vanara.PInvoke.Kernel32.AC_STATUS.AC_OFFLINE
               && status.ACLineStatus != Vanara.PInvoke.Kernel32.AC_STATUS.AC_LINE_BACKUP_POWER;
    }
}
