/*
 * Validates a work definition model: project id, name, agent group list, timeouts and parameter
 * rules are checked synchronously. Only when the project id is positive does an asynchronous rule
 * load the agent groups, the project and the referenced data parameters. It then checks that their
 * access groups fit the definition's own access group.
 */
using FluentValidation;
using Master.Shared;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Entities;
using Master.ViewModels.WorkDefinitions;

namespace Master.Models.Validators;

public partial class WorkDefinitionViewModelValidator<T>: AbstractValidator<T>
    where T : WorkDefinitionViewModel
{
    private readonly IAgentGroupsService _agentGroupsService;
    private readonly IProjectListService _projectService;
    private readonly IRpaParameterService _rpaParameterService;
    
    public WorkDefinitionViewModelValidator(
        IAgentGroupsService agentGroupsService,
        IProjectListService projectService,
        IRpaParameterService rpaParameterService,
        IStringLocalizer<SharedResource> localizer)
    {
        _agentGroupsService = agentGroupsService;
        _projectService = projectService;
        _rpaParameterService = rpaParameterService;
        
        RuleFor(x => x.ProjectId)
            .Must(CheckProjectId)
            .WithMessage(localizer["Project_Required"]);
        
        RuleFor(x => x.Name)
            .NotEmpty()
            .WithMessage(localizer["FieldRequiredErrorMessage", localizer["Name"]])
            .MaximumLength(50);
        
        // A null list passes, and only an empty list fails.
        RuleFor(x => x.AgentGroupIds)
            .Must(CheckAgentGroups)
            .WithMessage(localizer["AgentGroup_RequiredErrorMessage"]);

        RuleFor(x => x.WorkQueueStartTimeout)
            .Must(x => x is null or >= 0)
            .WithMessage(localizer["TaskQueueStartTimeoutLessZero"]);
            
        // Both bounds are checked against a non-null value: 0 and 86399 pass, while -1 and 86400
        // fail.
        RuleFor(x => x.ExecutionTimeout)
            .Must(x => x is null or >= 0 and < 86400)
            .WithMessage(localizer["TaskTimeoutRangeInvalid"]);
        
        // Duplicate names are found by comparing counts, so three parameters with two of them
        // named alike give 3 against 2 and fail.
        RuleFor(x => x)
            .Must(x => x.WorkDefinitionParams is null
                       || (x.WorkDefinitionParams.Count == x.WorkDefinitionParams.DistinctBy(d => d.Name).Count()))
            .WithMessage(localizer["ParametersHaveDuplicates"]);
        
        // A parameter is accepted when either its value or its data parameter is set.
        RuleForEach(x => x.WorkDefinitionParams)
            .Must((x, y) => y.ParameterValue != null || y.RpaParameterId != null)
            .WithMessage((_, y) => localizer["DataParameterIsNotSpecified", y.Name]);

        // The access check loads the project by its id, so it runs only when the id already passes
        // the first rule.
        When(x => CheckProjectId(x.ProjectId), () =>
        {
            RuleFor(x => x)
                .MustAsync((x, _) => 
                    CheckWorkDefinitionAccessGroupValidityAsync(x, x.AgentGroupIds))
                .WithMessage(localizer["InvalidTaskGroupsMessage"]);
        });
    }
    
    /// <summary>
    /// Zero and negative ids are treated as a missing project.
    /// </summary>
    private static bool CheckProjectId(int projectId)
    {
        return projectId > 0;
    }

    private static bool CheckAgentGroups(List<long>? agentGroupIds)
    {
        return agentGroupIds == null || agentGroupIds.Count > 0;
    }
    
    /// <summary>
    /// Returns true when no access groups are involved at all, or when the agent groups pass their
    /// own check and the project and every data parameter either share the definition's access
    /// group or have none.
    /// </summary>
    private async Task<bool> CheckWorkDefinitionAccessGroupValidityAsync(
        WorkDefinitionViewModel workDefinitionModel, 
        List<long>? agentGroupIds)
    {
        List<AgentGroup>? agentGroups = null;
        
        if (agentGroupIds is not null)
        {
            agentGroups = await _agentGroupsService
                .ListAgentGroupsByIdsAsync(agentGroupIds);
        }

        var project = await _projectService.GetByIdAsync(
            workDefinitionModel.ProjectId, false);

        // Only parameters that reference a data parameter give ids, and a null parameter list
        // gives an empty list, so no lookup is made.
        var rpaParametersId = workDefinitionModel.WorkDefinitionParams?
            .Where(s => s.RpaParameterId.HasValue)
            .Select(s => s.RpaParameterId!.Value)
            .ToList() ?? new();

        var rpaParameters = new List<RpaParameter>();

        if (rpaParametersId.Count > 0)
        {
            rpaParameters = await _rpaParameterService.ListByIdsArrAsync(rpaParametersId);
        }

        // When the definition, every agent group, the project and every data parameter all lack an
        // access group, the model is accepted at once.
        if (workDefinitionModel.AccessGroupId is null
            && (agentGroups is null || agentGroups.TrueForAll(
                    ag => ag.AccessGroups is null || !ag.AccessGroups.Any()))
            && project.AccessGroupId is null 
            && rpaParameters.TrueForAll(
                p => p.AccessGroupId is null))
        {
            return true;
        }

        // Agent group compatibility is checked first, and a failure there rejects the model before
        // the project and parameter groups are compared.
        if (!CheckAgentGroupValidity(
                workDefinitionModel, agentGroups))
        {
            return false;
        }

        // разрешаем task работать с ресурсами своей группы или с ресурсами без группы
        if ((project.AccessGroupId == workDefinitionModel.AccessGroupId
             || project.AccessGroupId is null) 
            && rpaParameters.TrueForAll(p => 
                p.AccessGroupId == workDefinitionModel.AccessGroupId
                || p.AccessGroupId is null))
        {
            return true;
        }

        // Reaching here means the project or some data parameter belongs to a non-null access
        // group that differs from the definition's.
        return false;
    }
}
