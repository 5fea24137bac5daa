namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Abstraction over the firewall rule store used for firewall rule ownership.
/// </summary>
internal interface IFirewallRuleStore
{
    /// <summary>
    /// Looks rules up by name; Add and Remove use the same name.
    /// </summary>
    string GetLocalPorts(string ruleName);
    void Add(FirewallRuleSpec rule);
    void Remove(string ruleName);
}
