/*
 * Records which share method was used. Each ShareCollectMethodEnum member carries a Description
 * attribute holding its label text.
 */
using System.ComponentModel;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface IShareCollectAnalytics
{
    Task CollectMethodAsync(ShareCollectMethodEnum shareMethod);
}

public enum ShareCollectMethodEnum
{
    [Description("Email: Gmail")] Gmail,
    [Description("Email: Outlook")] Outlook,
    [Description("Email: AOL")] Aol,
    [Description("Email: Office 365")] Office365,
    /// <summary>
    /// Manual is labelled as the custom email option.
    /// </summary>
    [Description("Email: Custom")] Manual,
    [Description("youtube")] Youtube,
}
