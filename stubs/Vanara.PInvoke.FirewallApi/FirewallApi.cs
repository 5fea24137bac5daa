// Stand-in for Vanara.PInvoke.FirewallApi: the firewall policy, rule collection and rule that callers create as
// NetFwPolicy2 / NetFwRule. A plain stand-in: the rules live in this process (one store shared by every policy object),
// nothing reaches the Windows firewall.
namespace Vanara.PInvoke;

public static partial class FirewallApi
{
    public enum NET_FW_RULE_DIRECTION
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2,
        NET_FW_RULE_DIR_MAX = 3
    }

    public enum NET_FW_ACTION
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_MAX = 2
    }

    [Flags]
    public enum NET_FW_PROFILE_TYPE2
    {
        NET_FW_PROFILE2_DOMAIN = 0x1,
        NET_FW_PROFILE2_PRIVATE = 0x2,
        NET_FW_PROFILE2_PUBLIC = 0x4,
        NET_FW_PROFILE2_ALL = 0x7FFFFFFF
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        NET_FW_RULE_DIRECTION Direction { get; set; }
        bool Enabled { get; set; }
        string Grouping { get; set; }
        NET_FW_PROFILE_TYPE2 Profiles { get; set; }
        NET_FW_ACTION Action { get; set; }
        string InterfaceTypes { get; set; }
    }

    public interface INetFwRules
    {
        /// <summary>The rule of that name; FileNotFoundException when there is none (as the COM API's ERROR_FILE_NOT_FOUND).</summary>
        INetFwRule Item(string name);
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    public class NetFwRule : INetFwRule
    {
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public int Protocol { get; set; }
        public string LocalPorts { get; set; } = "";
        public NET_FW_RULE_DIRECTION Direction { get; set; } = NET_FW_RULE_DIRECTION.NET_FW_RULE_DIR_IN;
        public bool Enabled { get; set; }
        public string Grouping { get; set; } = "";
        public NET_FW_PROFILE_TYPE2 Profiles { get; set; } = NET_FW_PROFILE_TYPE2.NET_FW_PROFILE2_ALL;
        public NET_FW_ACTION Action { get; set; } = NET_FW_ACTION.NET_FW_ACTION_ALLOW;
        public string InterfaceTypes { get; set; } = "All";
    }

    public class NetFwPolicy2 : INetFwPolicy2
    {
        private static readonly RuleStore Store = new();

        public INetFwRules Rules => Store;

        private sealed class RuleStore : INetFwRules
        {
            private readonly Dictionary<string, INetFwRule> _rules = new(StringComparer.OrdinalIgnoreCase);

            public INetFwRule Item(string name)
            {
                lock (_rules)
                {
                    return _rules.TryGetValue(name, out var rule)
                        ? rule
                        : throw new FileNotFoundException("No firewall rule of that name.", name);
                }
            }

            public void Add(INetFwRule rule)
            {
                ArgumentNullException.ThrowIfNull(rule);
                lock (_rules)
                {
                    // A rule whose name matches ignoring case replaces the stored one here, where
                    // the Windows firewall keeps both as separate rules.
                    _rules[rule.Name] = rule;
                }
            }

            public void Remove(string name)
            {
                lock (_rules)
                {
                    _rules.Remove(name);
                }
            }
        }
    }
}
