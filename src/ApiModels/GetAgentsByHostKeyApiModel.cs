/*
 * Carries the host key used to look up agents.
 */
namespace Master.ApiModels
{
    public record GetAgentsByHostKeyApiModel
    {
        public string Key { get; set; }
    }
}
