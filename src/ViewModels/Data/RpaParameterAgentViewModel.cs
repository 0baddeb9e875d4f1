/*
 * Pairs a parameter id and an agent id with a value and login credentials for that pair.
 */
namespace Master.ViewModels.Data
{
    public sealed class RpaParameterAgentViewModel
    {
        public long ParameterId { get; set; }
        public long AgentId { get; set; }
        public string Value { get; set; }
        public string AuthLogin { get; set; }
        public string AuthPassword { get; set; }
    }
}
