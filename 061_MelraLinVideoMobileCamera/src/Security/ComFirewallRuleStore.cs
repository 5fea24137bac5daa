/*
 * Reads, adds and removes Windows Firewall rules through the COM firewall API. Each method creates
 * its own NetFwPolicy2, takes its Rules collection, and performs one operation on it. A finally
 * block then hands every COM object the method obtained to Release, so no state is kept between
 * calls.
 */
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using static Vanara.PInvoke.FirewallApi;

namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Firewall rule store implementation backed by the Windows Advanced Firewall COM API.
/// </summary>
internal sealed class ComFirewallRuleStore : IFirewallRuleStore
{
    /// <summary>
    /// This is the HRESULT form of the Win32 file-not-found error, which marks a rule name that is
    /// not in the collection.
    /// </summary>
    private const int ErrorFileNotFound = unchecked((int)0x80070002);



    public string? GetLocalPorts(string ruleName)

    {

        INetFwPolicy2? policy = null;

        INetFwRules? rules = null;

        INetFwRule? rule = null;

        try

        {

            policy = (INetFwPolicy2)new NetFwPolicy2();

            rules = policy.Rules;

            try

            {

                // Item throws rather than returning null for an unknown name. Both exception forms
                // become a null result; any other error propagates.
                rule = rules.Item(ruleName);

            }

            catch (Exception ex) when (ex is FileNotFoundException || (ex is COMException com && com.HResult == ErrorFileNotFound))

            {

                return null; // Rule does not exist

            }

            // LocalPorts is read here, before the finally block releases the rule.
            return rule?.LocalPorts;

        }

        finally

        {

            Release(rule);

            Release(rules);

            Release(policy);

        }

    }



    public void Add(FirewallRuleSpec spec)

    {

        INetFwPolicy2? policy = null;

        // The rule is created before the try, so it is still released if a property setter or Add
        // throws.
        INetFwRule? rule = (INetFwRule)new NetFwRule();

        INetFwRules? rules = null;

        try

        {

            rule.Name = spec.Name;

            rule.Description = spec.Description;

            rule.Protocol = spec.Protocol;

            // Invariant culture keeps locale group separators out of the port string.
            rule.LocalPorts = spec.Port.ToString(CultureInfo.InvariantCulture);

            rule.Direction = NET_FW_RULE_DIRECTION.NET_FW_RULE_DIR_IN;

            rule.Enabled = true;

            rule.Grouping = spec.Grouping;

            rule.Profiles = NET_FW_PROFILE_TYPE2.NET_FW_PROFILE2_ALL;

            rule.Action = NET_FW_ACTION.NET_FW_ACTION_ALLOW;

            rule.InterfaceTypes = "All";

            policy = (INetFwPolicy2)new NetFwPolicy2();

            rules = policy.Rules;

            rules.Add(rule);

        }

        finally

        {

            Release(rules);

            Release(rule);

            Release(policy);

        }

    }



    public void Remove(string ruleName)

    {

        INetFwPolicy2? policy = null;

        INetFwRules? rules = null;

        try

        {

            policy = (INetFwPolicy2)new NetFwPolicy2();

            rules = policy.Rules;

            rules.Remove(ruleName);

        }

        finally

        {

            Release(rules);

            Release(policy);

        }

    }



    /// <summary>
    /// FinalReleaseComObject drops the wrapper's whole reference count at once, so the object must
    /// not be used afterwards. Null and non-COM arguments are skipped.
    /// </summary>
    private static void Release(object? comObject)

    {

        if (comObject != null && Marshal.IsComObject(comObject))

        {

            Marshal.FinalReleaseComObject(comObject);

        }

    }

}
