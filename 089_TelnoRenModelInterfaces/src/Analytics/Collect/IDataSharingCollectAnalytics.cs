namespace TelnoRen.Model.Interfaces.Analytics.Collect;

/// <summary>
/// Reports the user's data sharing consent whenever the privacy settings are saved; it has no
/// members of its own, the reporting is driven by the settings.
/// </summary>
public interface IDataSharingCollectAnalytics
{
}
