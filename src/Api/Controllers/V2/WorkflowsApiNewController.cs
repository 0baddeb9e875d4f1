/*
 * Serves the version 2 REST API for listing, reading, creating, updating, deleting, starting and
 * stopping workflows. Each action maps request contracts to business models with AutoMapper, calls
 * IWorkflowListService, and maps the results back to response contracts. Actions on a single
 * workflow first load it by id. When that workflow has an access group, they check the caller's
 * right on that group before acting; a workflow with no access group skips that check. Create and
 * Delete store values in audit locals, which the templates in their ApiAudit attributes read.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.UserAuth;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Cache;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Webhooks;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Workflows;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Workflows;
using EVVIVIO.Master.Contracts.Responses.V2.Workflows;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using System.Net;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Requests must carry a Bearer token that meets the ApiTargetToken policy. No action catches
/// exceptions, so errors thrown by the service reach the ApiExceptionFilterAttribute registered for
/// this controller.
/// </summary>
[ApiVersion("2.0")]
[Route("api/v{version:apiVersion}/workflows")]
[ApiController]
[AuditDisplayName(Sections.Workflows)]
[ApiAudit(Sections.Api)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<WorkflowsApiNewController>))]
public class WorkflowsApiNewController : AbstractApiController
{
    /// <summary>
    /// Every data operation in the actions goes through this one service.
    /// </summary>
    private readonly IWorkflowListService _workflowListService;
    private readonly IMapper _mapper;
    private readonly IMasterUserCacheService _masterUserCacheService;

    /// <summary>
    /// Tells the base controller which section this controller belongs to.
    /// </summary>
    protected override Sections Section => Sections.Workflows;

    /// <summary>
    /// The audit service, access-group service, user and feature manager go only to
    /// AbstractApiController. The _currentUser used by the actions is inherited from it.
    /// </summary>
    public WorkflowsApiNewController(
        IWorkflowListService workflowListService,
        IMapper mapper,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IMasterUserCacheService masterUserCacheService,
        IAccessGroupsService accessGroupsService)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _workflowListService = workflowListService;
        _mapper = mapper;
        _masterUserCacheService = masterUserCacheService;
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsView)]
    [HttpGet]
    [ProducesResponseType(typeof(WorkflowListResponse), (int)HttpStatusCode.OK)]
    public async Task<IActionResult> List([FromQuery] WorkflowListRequest request)
    {
        // Invalid query binding returns an audited bad request with the validation errors, before
        // any service call.
        if (!ModelState.IsValid)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<WorkflowListFilter>(request);
        // No sorting, a start of 0 and a count of int.MaxValue ask for the whole filtered list, so
        // the response is not paged.
        var result = await _workflowListService.ListAsync(filter, Array.Empty<ListSortingModel>(), 0, int.MaxValue);

        var response = _mapper.Map<List<WorkflowListResponseItem>>(result.Items);

        return Ok(new WorkflowListResponse(response));
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsView)]
    [HttpGet("{id}")]
    [ProducesResponseType(typeof(WorkflowDetailsResponse), (int)HttpStatusCode.OK)]
    public async Task<IActionResult> GetById([BindRequired] int id)
    {
        var dbModel = await _workflowListService.GetByIdAsync(id);
        // A null AccessGroupId lets any caller with WorkflowsView read the workflow. Only a set
        // group needs the per-group check.
        if (dbModel.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(dbModel.AccessGroupId, PermissionEnum.WorkflowsView))
        {
            // A failed group check returns a bare 403 with no body.
            return StatusCode((int)HttpStatusCode.Forbidden);
        }

        var response = _mapper.Map<WorkflowDetailsResponse>(dbModel);

        return Ok(response);
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsCreate)]
    [HttpPost]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] WorkflowCreateRequest request, string? fields)
    {
        // The create request check access to the access group.
        await BaseRequestValidationAsync(PermissionEnum.WorkflowsCreate, LoggableAction.Create, request.AccessGroupId);

        // CreateEmptyAsync returns only the new id. The entity is then read back by that id so the
        // response shows the stored state.
        var newEntity = _mapper.Map<WorkflowModelNew>(request);

        var createdId = await _workflowListService.CreateEmptyAsync(newEntity);
        var createdEntity = _mapper.Map<WorkflowDetailsResponse>(await _workflowListService.GetByIdAsync(createdId!.Value));

        SetCreatedLocations(createdId, "workflows", "WorkflowSchemas", false);
        // Saves the id under "createdId", the key the ApiAudit template on Create reads as the
        // changed object.
        AuditVar(createdId, "createdId");

        return createdEntity.CreatedResponse(fields);
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsEdit)]
    [HttpPut("{id}")]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] WorkflowUpdateRequest request)
    {
        // The access group named in the request goes through BaseRequestValidationAsync. The
        // workflow's current group is checked below, so changing a workflow's group must pass both
        // checks.
        await BaseRequestValidationAsync(PermissionEnum.WorkflowsEdit, LoggableAction.Edit, request.AccessGroupId);

        var existing = await _workflowListService.GetByIdAsync(id);
        if (existing.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(existing.AccessGroupId, PermissionEnum.WorkflowsEdit))
        {
            return StatusCode((int)HttpStatusCode.Forbidden);
        }

        var updatedModel = _mapper.Map<WorkflowModelEdit>(request);
        // The route id overwrites any id the mapper set, so the body cannot target a different
        // workflow.
        updatedModel.Id = id;

        await _workflowListService.UpdateAsync(updatedModel);

        return Ok();
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsDelete)]
    [HttpDelete("{id}")]
    [ApiAudit(changedObjectNameTemplate: "{Locals[\"obj.Name\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        var workflow = await _workflowListService.GetByIdAsync(id);
        if (workflow.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(workflow.AccessGroupId, PermissionEnum.WorkflowsDelete))
        {
            return StatusCode((int)HttpStatusCode.Forbidden);
        }

        // The name is captured before deletion because the workflow can no longer be loaded
        // afterwards. The ApiAudit template on Delete reads it as "obj.Name".
        AuditVar(workflow.Name, "obj.Name");

        await _workflowListService.DeleteByIdAsync(id);

        return Ok();
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsRun)]
    [HttpPost("start/{id}")]
    [ApiAudit(action: LoggableAction.Run)]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<IActionResult> Start([BindRequired] long id, [FromBody] WorkflowRunParameterRequest request, CancellationToken cancellationToken)
    {
        // A parameter whose Type is not a defined enum value becomes a plain-text parameter under
        // its own name with its raw value.
        var parameters = new List<ActivityParameter>();

        // All undefined-type parameters are added before any defined-type ones, whatever their
        // order in the request.
        foreach (var parameter in request.Parameters.Where(x => !Enum.IsDefined(x.Type)))
        {
            parameters.Add(new ActivityParameter.PlainTextParameter(parameter.Name)
            {
                Value = parameter.Value
            });
        }

        // Other defined types are converted by WorkflowParameterConverter. Each
        // Recipients-type parameter adds the whole recipient list again, so two of them add every
        // recipient twice.
        foreach (var parameter in request.Parameters.Where(x => Enum.IsDefined(x.Type)))
        {
            if (parameter.Type == WorkflowRunParameter.Recipients)
            {
                // The recipient list is read only through a Recipients-type parameter. Without
                // one, request.Recipients is ignored.
                foreach (var party in request.Recipients)
                {
                    // Users, groups and roles each map to their own fixed parameter name.
                    // A recipient of any other type is skipped without an error.
                    if (party.Type == MasterWebhookRecipientImpersonationModel.UserImpersonationName)
                    {
                        // User recipients go under the name "recipients". Three users add three
                        // separate "recipients" parameters.
                        parameters.Add(new ActivityParameter.PlainTextParameter("recipients")
                        {
                            Value = party.Value
                        });
                    }
                    else if (party.Type == MasterWebhookRecipientImpersonationModel.GroupImpersonationName)
                    {
                        // Group recipients go under the name "groups".
                        parameters.Add(new ActivityParameter.PlainTextParameter("groups")
                        {
                            Value = party.Value
                        });
                    }
                    else if (party.Type == MasterWebhookRecipientImpersonationModel.RoleImpersonationName)
                    {
                        // Role recipients go under the name "role".
                        parameters.Add(new ActivityParameter.PlainTextParameter("role")
                        {
                            Value = party.Value
                        });
                    }
                }
            }
            else
            {
                parameters.Add(_mapper.Map<ActivityParameter>(parameter));
            }
        }

        // Parameters are built before the workflow is loaded. A caller without the group right
        // still goes through the conversion, but nothing starts.
        var dbEntity = await _workflowListService.GetByIdAsync(id);
        // Check that the user has the relevant permission (WorkflowsRun) for the workflow's access group,
        // in case they have this role for multiple access groups.
        if (dbEntity.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(dbEntity.AccessGroupId, PermissionEnum.WorkflowsRun))
        {
            return StatusCode((int)HttpStatusCode.Forbidden);
        }

        // The converted parameter list is passed to the service in the order it was built.
        await _workflowListService.StartAsync(id, false, parameters);

        return Ok("Started");
    }

    [PermissionAuthorize(PermissionEnum.WorkflowsRun)]
    [HttpPost("stop/{id}")]
    [ProducesResponseType((int)HttpStatusCode.OK)]
    [ApiAudit(action: LoggableAction.Stop)]
    public async Task<IActionResult> Stop([BindRequired] long id)
    {
        // The workflow is loaded first so both the group check and the status test use this one
        // read.
        var workflow = await _workflowListService.GetByIdAsync(id);
        // Check that the user has the relevant permission (WorkflowsRun) for the workflow's access group,
        // in case they have this role for multiple access groups.
        if (workflow.AccessGroupId.HasValue && !await _currentUser.CheckAccessGroupAsync(workflow.AccessGroupId, PermissionEnum.WorkflowsRun))
        {
            return StatusCode((int)HttpStatusCode.Forbidden);
        }

        // Only a workflow whose last status is Executing can be stopped. Any other status returns
        // 400 with no body.
        if (workflow.LastStatus == WorkflowStatuses.Executing)
        {
            // Only reached after both the access check and the Executing status test have passed.
            await _workflowListService.StopWorkflowAsync(id, true);
            return Ok("Workflow stopped successfully.");
        }

        return BadRequest();
    }

    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A null or blank id gives null without a lookup. Otherwise the id is parsed with
        // long.Parse, so a non-numeric id throws FormatException. The result is the workflow's
        // name, or null when the service returns null.
        return string.IsNullOrWhiteSpace(id) ? null : (await _workflowListService.GetByIdAsync(long.Parse(id)))?.Name;
    }
}
