namespace TelnoRen.Licensing;

/// <summary>
/// Offline use ends at whichever limit is reached first: 14 days since the last online check or 70
/// offline starts.
/// </summary>
public static class LicenseConstants
{
    // Days before forcing online validation
    public const int MaxDaysWithoutOnlineCheck = 14;

    // Maximum number of offline usages before forcing online check
    public const int MaxOfflineUsages = 70;

    // Last successful online validation time
    public const string LastSuccessfulOnlineCheckKey = "LastSuccessfulOnlineCheck";

    // Last usage timestamp
    public const string LastUsageTimestampKey = "LastUsageTimestamp";

    /// <summary>
    /// Stored count left before an online check is required; starts from MaxOfflineUsages.
    /// </summary>
    public const string RemainingOfflineUsagesKey = "RemainingOfflineUsages";

    // Stored machine ID for change detection
    public const string MachineIdKey = "MachineId";

    public const string LastOfflineUsageTimestampKey = "LastOfflineUsageTimestamp";

    /// <summary>
    /// Storage keys below; renaming any value loses previously stored data.
    /// </summary>
    public const string CurrentSessionIdKey = "CurrentSessionId";

    public const string ResponseTimestampKey = "ResponseTimestamp";
    public const string LastFailedCheckReasonKey = "LastFailedCheckReason";
    public const string LastFailedCheckTimeKey = "LastFailedCheckTime";
}
