/*
 * Bundles agent groups, projects, project versions, work queues and parameter data into one
 * positional record.
 */
namespace Master.Services.Htmx;

public record AccessGroupChangeData(
    List<HtmxAgentGroupDto> AgentGroups,
    List<HtmxProjectDto> Projects,
    List<HtmxProjectVersionDto> ProjectVersions,
    List<HtmxWorkQueueDto> WorkQueues,
    ParameterTableData ParameterData
);
