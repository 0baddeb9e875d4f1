/*
 * Positional record pairing an agent group's name, agent count and access-group ids.
 */
namespace Master.Services.Htmx;

public record HtmxAgentGroupDto(
    long Id,
    string Name,
    int AgentCount,
    List<long> AccessGroupIds);
