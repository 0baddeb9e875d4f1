/*
 * Agent credentials keyed by a string Key that starts as null!, so callers must set it.
 */
namespace Master.Models.Hosts.Response
{
    public class AgentInfo
    {
        public string Key { get; set; } = null!;
        public string? Login { get; set; }
        public string? Password { get; set; }
    }
}
