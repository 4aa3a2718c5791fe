// Stand-in for the WindowsFirewallHelper package, which the package registry here does not serve.
// An in-memory firewall with only the members the launcher calls; it changes no real firewall.
namespace WindowsFirewallHelper
{
    [Flags]
    public enum FirewallProfiles
    {
        Domain = 1,
        Private = 2,
        Public = 4
    }

    public enum FirewallDirection
    {
        Inbound,
        Outbound
    }

    public enum FirewallAction
    {
        Block,
        Allow
    }

    public interface IFirewallRule
    {
        FirewallDirection Direction { get; set; }
    }

    public interface IFirewall
    {
        ICollection<IFirewallRule> Rules { get; }
        IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename);
    }

    /// <summary>
    /// Rules compare by value, so an equal rule is found among the existing ones.
    /// </summary>
    internal record FirewallRule(FirewallProfiles Profiles, string Name, FirewallAction Action, string ApplicationName) : IFirewallRule
    {
        public FirewallDirection Direction { get; set; }
    }

    internal class InMemoryFirewall : IFirewall
    {
        public ICollection<IFirewallRule> Rules { get; } = new List<IFirewallRule>();

        public IFirewallRule CreateApplicationRule(FirewallProfiles profiles, string name, FirewallAction action, string filename)
        {
            return new FirewallRule(profiles, name, action, filename);
        }
    }

    public static class FirewallManager
    {
        private static readonly IFirewall _instance = new InMemoryFirewall();

        public static bool TryGetInstance(out IFirewall? firewall)
        {
            firewall = _instance;
            return true;
        }
    }
}
