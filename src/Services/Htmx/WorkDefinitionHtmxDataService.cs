/*
 * Builds Htmx DTO lists of projects, versions, work queues, workflows, data queues, agent groups
 * and RPA parameters by calling the injected list and lookup services and projecting their
 * entities into small records. Most public methods are a single fetch-and-map.
 * GetParameterTableDataAsync pairs the access-group parameter list with a second lookup by the
 * same ids that carries descriptions. GetAccessGroupChangeDataAsync runs four of these loaders
 * concurrently, then picks a current project and loads its versions. No state is kept between
 * calls beyond the injected services.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Services.Htmx;

public class WorkDefinitionHtmxDataService : IWorkDefinitionHtmxDataService
{
    private readonly IAccessGroupSelectListsService _accessGroupSelectListsService;
    private readonly IRpaParameterService _rpaParameterService;
    private readonly IProjectService _projectService;
    private readonly IWorkDefinitionListService _workDefinitionListService;
    private readonly IWorkflowListService _workflowListService;

    private readonly IDataQueueListService _dataQueueListService;

    public WorkDefinitionHtmxDataService(
        IAccessGroupSelectListsService accessGroupSelectListsService,
        IRpaParameterService rpaParameterService,
        IProjectService projectService,
        IWorkDefinitionListService workDefinitionListService,
        IWorkflowListService workflowListService,
        IDataQueueListService dataQueueListService)
    {
        _accessGroupSelectListsService = accessGroupSelectListsService;
        _rpaParameterService = rpaParameterService;
        _projectService = projectService;
        _workDefinitionListService = workDefinitionListService;
        _workflowListService = workflowListService;
        _dataQueueListService = dataQueueListService;
    }

    /// <summary>
    /// Table rows come from the access-group parameter list, while the same ids are re-read through
    /// the RPA parameter service into an id-keyed map that also holds Description. An id the second
    /// service does not return simply has no map entry.
    /// </summary>
    public async Task<ParameterTableData> GetParameterTableDataAsync()
    {
        var availableParameters = await GetRpaParametersAsync();
        var rpaParameterIds = availableParameters.Select(p => p.Id).ToList();
        var hydratedValuesMap = await HydrateRpaParameterValuesAsync(rpaParameterIds);

        var htmxParams = availableParameters
            .Select(p => new HtmxRpaParameterDto(p.Id, p.Key, p.Type, p.Value, p.AccessGroupId))
            .ToList();

        return new ParameterTableData(htmxParams, hydratedValuesMap);
    }

    public async Task<List<HtmxProjectVersionDto>> GetProjectVersionsAsync(long projectId)
    {
        var versions = await _projectService.GetVersionsAsync(projectId);
        return versions.Select(v => new HtmxProjectVersionDto(v.Id, v.Version)).ToList();
    }

    /// <summary>
    /// All four loaders start before any await so they run concurrently. Each Result is read only
    /// after WhenAll, when every task has completed, so nothing blocks. If any loader fails,
    /// WhenAll rethrows and no data is returned.
    /// </summary>
    public async Task<AccessGroupChangeData> GetAccessGroupChangeDataAsync(long? currentProjectId)
    {
        var agentGroupsTask = GetAgentGroupsAsync();
        var projectsTask = GetProjectsAsync();
        var workQueuesTask = GetWorkQueuesAsync();
        var parameterDataTask = GetParameterTableDataAsync();

        await Task.WhenAll(agentGroupsTask, projectsTask, workQueuesTask, parameterDataTask);

        var projects = projectsTask.Result;
        // With an id, this is the matching project, or null if that id is not in the list. Without
        // an id, it is the first project. For example, a null id with projects [7, 9] selects 7.
        var currentProject = currentProjectId.HasValue
            ? projects.FirstOrDefault(p => p.Id == currentProjectId.Value)
            : projects.FirstOrDefault();

        // Versions load after the others because they depend on the chosen project. No project
        // yields an empty list rather than a call.
        var versions = currentProject != null 
            ? await GetProjectVersionsAsync(currentProject.Id) 
            : new List<HtmxProjectVersionDto>();

        return new AccessGroupChangeData(agentGroupsTask.Result, projects, versions, workQueuesTask.Result, parameterDataTask.Result);
    }

    public async Task<List<HtmxProjectDto>> GetProjectsAsync()
    {
        var projects = await _accessGroupSelectListsService.GetProjectsAsync();
        return projects.Select(p => new HtmxProjectDto(p.Id, p.Name, p.AccessGroupId)).ToList();
    }

    public async Task<List<HtmxWorkDefinitionDto>> GetWorkDefinitionsAsync(long? accessGroupId)
    {
        var workDefinitions = await _workDefinitionListService.ListAllWorkDefinitionsAsync(accessGroupId);
        // Null titles become empty strings. Every item is stamped with the requested
        // accessGroupId, not a per-item value, so a null argument gives null on each DTO.
        return workDefinitions.Select(x => new HtmxWorkDefinitionDto(x.Id, x.Title ?? string.Empty, accessGroupId)).ToList();
    }

    public async Task<List<HtmxWorkQueueDto>> GetWorkQueuesAsync()
    {
        var queues = await _accessGroupSelectListsService.GetWorkQueuesAsync();
        return queues.Select(q => new HtmxWorkQueueDto(q.Id, q.Name, q.Type, q.AccessGroupId)).ToList();
    }

    public async Task<List<HtmxWorkflowSchemaDto>> GetWorkflowSchemasAsync(long? accessGroupId)
    {
        var workflows = await _workflowListService.ListAllWorkflowsAsync(accessGroupId); 
        return workflows.Select(q => new HtmxWorkflowSchemaDto(q.Id, q.Title ?? string.Empty, accessGroupId)).ToList();
    }

    public async Task<List<HtmxDataQueueDto>> GetDataQueuesAsync(long? accessGroupId)
    {
        var queues = await _dataQueueListService.ListAllDataQueuesAsync(accessGroupId);
        return queues.Select(q => new HtmxDataQueueDto(q.Id, q.Title ?? string.Empty, accessGroupId)).ToList();
    }

    public async Task<List<HtmxAgentGroupDto>> GetAgentGroupsAsync()
    {
        var groups = await _accessGroupSelectListsService.GetAgentGroupsAsync();
        // Each group is reduced to its agent count and the ids of its access groups. Agents and
        // AccessGroups must be non-null here.
        return groups.Select(ag => new HtmxAgentGroupDto(
            ag.Id, 
            ag.Name, 
            ag.Agents.Count, 
            ag.AccessGroups.Select(a => a.Id).ToList()
        )).ToList();
    }

    private async Task<List<RpaParameter>> GetRpaParametersAsync()
    {
        var rpaParameters = await _accessGroupSelectListsService.GetRpaParametersAsync();
        return rpaParameters.ToList();
    }

    private async Task<Dictionary<long, HtmxRpaParameterHydratedDto>> HydrateRpaParameterValuesAsync(List<long> rpaParameterIds)
    {
        // An empty id list returns an empty map without calling the parameter service.
        if (rpaParameterIds.Count == 0)
        {
            return new Dictionary<long, HtmxRpaParameterHydratedDto>();
        }

        var rpaParameters = await _rpaParameterService.ListByIdsArrAsync(rpaParameterIds);
        // ToDictionary throws if the service returns two entries with the same Id.
        return rpaParameters.ToDictionary(
            k => k.Id,
            v => new HtmxRpaParameterHydratedDto(v.Id, v.Key, v.Description, v.Type, v.Value)
        );
    }
}
