/*
 * Supplies lookup data for work definition HTMX views. Workflow schemas, data queues and work
 * definitions are filtered by a nullable access group id, and project versions are fetched for a
 * single project id. Work queues, agent groups and projects take no filter.
 */
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Services.Htmx;

public interface IWorkDefinitionHtmxDataService
{
    Task<ParameterTableData> GetParameterTableDataAsync();
    Task<List<HtmxProjectVersionDto>> GetProjectVersionsAsync(long projectId);
    /// <summary>
    /// The current project id may be null, so callers need not have a project selected.
    /// </summary>
    Task<AccessGroupChangeData> GetAccessGroupChangeDataAsync(long? currentProjectId);
    Task<List<HtmxProjectDto>> GetProjectsAsync();
    Task<List<HtmxWorkDefinitionDto>> GetWorkDefinitionsAsync(long? accessGroupId);
    Task<List<HtmxWorkQueueDto>> GetWorkQueuesAsync();
    Task<List<HtmxAgentGroupDto>> GetAgentGroupsAsync();
    Task<List<HtmxWorkflowSchemaDto>> GetWorkflowSchemasAsync(long? accessGroupId);
    Task<List<HtmxDataQueueDto>> GetDataQueuesAsync(long? accessGroupId);
}
