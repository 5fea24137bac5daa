using System.ComponentModel;

namespace TelnoRen.Model.Interfaces.Analytics.Collect;

public interface ILoginCollectAnalytics
{
    Task CollectMethodAsync(LoginCollectMethodEnum loginMethod);
}

/// <summary>
/// Login method; the Description text is the readable label.
/// </summary>
public enum LoginCollectMethodEnum
{
    [Description("Built In")] BuiltIn,
    [Description("Facebook")] Facebook,
    // 110 Online/ObvaNexLoginModel: an online-account login, neither built in nor Facebook.
    [Description("None")] None
}
