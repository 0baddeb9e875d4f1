/*
 * Validates an incoming work definition model with FluentValidation rules that the constructor
 * registers. Local checks cover agent group presence, timeout ranges and parameter names. Async
 * checks look up the project and work queue through injected services. A final whole-model rule
 * loads agent groups, project, work queue and referenced RPA parameters, and checks that their
 * access groups agree with the task's.
 */
using FluentValidation;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Contracts.Models;

namespace Master.Api.Validators;

public partial class WorkDefinitionValidator : AbstractValidator<WorkDefinitionApiModel>
{
    private readonly IAgentGroupsService _agentGroupsService;
    private readonly IProjectListService _projectService;
    private readonly IRpaParameterService _rpaParameterService;
    private readonly IWorkQueuesService _workQueuesService;

    public WorkDefinitionValidator(IAgentGroupsService agentGroupsService,
        IProjectListService projectService,
        IRpaParameterService rpaParameterService,
        IWorkQueuesService workQueuesService)
    {
        _agentGroupsService = agentGroupsService;
        _projectService = projectService;
        _rpaParameterService = rpaParameterService;
        _workQueuesService = workQueuesService;

        // A null list passes; only an empty list fails, because CheckAgentGroups returns false
        // just for Count == 0.
        RuleFor(x => x.AgentGroupIds).Must(CheckAgentGroups!).WithMessage("At least one agent group is required");
        // This rule has no failing result: a missing project surfaces as
        // RelatedEntityNotExistsException from CheckProjectAsync rather than as a validation
        // message.
        RuleFor(x => x.ProjectId).MustAsync((x, a) => CheckProjectAsync(x));
        // A null WorkQueueId passes; otherwise the queue must be returned non-null by the service.
        RuleFor(x => x.WorkQueueId).MustAsync(async (x, a) => await CheckWorkQueueAsync(x))
            .WithMessage(dset => $"WorkQueue Id: {dset.WorkQueueId} does not exist");
        RuleFor(x => x.WorkQueueStartTimeout).Must(x => x is >= 0 or null)
            .WithMessage("Task queue start timeout should be greater than zero");
        // Null passes; 86399 passes while 86400 fails, since the upper bound is exclusive.
        RuleFor(x => x.ExecutionTimeout).Must(x => x is >= 0 and < 86400 or null)
            .WithMessage("Task timeout value should be in the range 0-86400");
        // Counts names, not ids: two parameters both named "a" give Count 2 against 1 distinct
        // name, so the rule fails; a null list passes.
        RuleFor(x => x).Must(x => x.WorkParams == null || x.WorkParams.Count == x.WorkParams.DistinctBy(d => d.Name).Count())
            .WithMessage("Parameters have duplicate keys");
        // Each parameter's Name must equal the Name of the first parameter with the same Id, so
        // when two entries share an Id with different names, the later one fails.
        RuleForEach(x => x.WorkParams).Must((x, p) => x.WorkParams != null &&
                                                       p.Name == x.WorkParams.FirstOrDefault(s => s.Id == p.Id)?.Name)
            .WithMessage((x, y) => $"Data parameter '{y.Name}' is not specified");
        RuleFor(x => x).MustAsync((x, a) => CheckWorkDefinitionAccessGroupValidityAsync(x, x.AgentGroupIds))
            .WithMessage("Access groups of task's connected entities do not intersect");
    }

    private bool CheckAgentGroups(List<long> agentGroupIds)
    {
        if (agentGroupIds == null || agentGroupIds.Count > 0)
            return true;

        return false;
    }

    private async Task<bool> CheckProjectAsync(long projectId)
    {
        try
        {
            // The returned project is discarded; only ItemNotFoundException matters, and it is
            // rethrown as RelatedEntityNotExistsException.
            await _projectService.GetByIdAsync(projectId, false);
        }
        catch (ItemNotFoundException)
        {
            throw new RelatedEntityNotExistsException(projectId, "RpaProject");
        }

        return true;
    }

    private async Task<bool> CheckWorkQueueAsync(long? workQueueId)
    {
        if (!workQueueId.HasValue) return true;

        var result = await _workQueuesService.GetAsync(workQueueId.Value);
        return result != null;
    }

    private async Task<bool> CheckWorkDefinitionAccessGroupValidityAsync(WorkDefinitionApiModel workDefinitionModel,
        List<long> agentGroupIds)
    {
        // Stays null when no ids were given, which the checks below treat like agent groups
        // without access groups.
        List<AgentGroup> agentGroups = null;
        if (agentGroupIds != null)
            agentGroups = await _agentGroupsService.ListAgentGroupsByIdsAsync(agentGroupIds);

        var project = await _projectService.GetByIdAsync(workDefinitionModel.ProjectId, false);
        var workQueue = workDefinitionModel.WorkQueueId.HasValue
            ? await _workQueuesService.GetAsync(workDefinitionModel.WorkQueueId.Value)
            : null;
        // Only parameters that reference an RPA parameter are collected; with none, the service
        // call is skipped and the empty list makes every TrueForAll below return true.
        var rpaParameterIds = workDefinitionModel.WorkParams?
            .Where(s => s.RpaParameterId.HasValue).Select(s => s.RpaParameterId.Value).ToList();
        var rpaParameters = new List<RpaParameter>();
        if (rpaParameterIds?.Count > 0)
        {
            rpaParameters = await _rpaParameterService.ListByIdsArrAsync(rpaParameterIds);
        }

        // если схемы доступа у АГ не заданы и схема доступа task не задана
        if (workDefinitionModel.AccessGroupId == null &&
            (agentGroups == null || agentGroups.TrueForAll(ag => ag.AccessGroups == null || ag.AccessGroups.Count == 0)))
        {
            // Схема доступа работ = Схема доступа проекта
            // Схема доступа работ = Схема доступа входных данных
            if (project.AccessGroupId == null &&
                rpaParameters.TrueForAll(p => p.AccessGroupId == null) &&
                (workQueue == null || workQueue.AccessGroupId == null))
            {
                // Passes when neither the task, its agent groups, the project, the RPA parameters
                // nor the work queue carries an access group.
                return true;
            }
        }

        // Схема доступа всех  АГ = Схема доступа работ= Схема доступа проекта
        // Схема доступа всех  АГ = Схема доступа работ= Схема доступа входных данных
        if (!CheckAgentGroupValidity(workDefinitionModel, agentGroups)) return false;
        // The project, each RPA parameter and the queue must each either lack an access group or
        // match the task's; e.g. task 5, project null, parameter 5, queue 7 fails and falls
        // through to false.
        if ((project.AccessGroupId == workDefinitionModel.AccessGroupId || project.AccessGroupId == null) &&
            rpaParameters.TrueForAll(p =>
                p.AccessGroupId == workDefinitionModel.AccessGroupId ||
                p.AccessGroupId == null) && (workQueue == null ||
                                             workQueue.AccessGroupId is null ||
                                             workQueue.AccessGroupId == workDefinitionModel.AccessGroupId))
        {
            return true;
        }

        return false;
    }
}
