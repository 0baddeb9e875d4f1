/*
 * Exposes version 2.0 endpoints to list, read, create, update and delete agents, behind
 * bearer-token authentication and per-action permission attributes. Requests are mapped with
 * AutoMapper into filter or model types and handed to the agent services, and the results are
 * mapped back to response contracts. Create and Update validate the body and access group through
 * the base class before any service call. They reject missing credentials or unknown notification
 * statuses with an audited 400. Create and Delete store the created id and the agent name with
 * AuditVar under names that their ApiAudit templates reference.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Controllers;
using Master.Api.Extensions;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Agent;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.Agents;
using EVVIVIO.Master.Contracts.Responses.V2.Agents;

namespace Master.Api.Controllers.V2;

/// <summary>
/// Agents endpoints for managing agent data and configurations
/// </summary>
[ApiVersion("2.0")]
[Authorize(AuthenticationSchemes = AuthenticationSchemes.BearerScheme, Policy = Policies.ApiTargetTokenPolicy)]
[ApiController]
[Route("api/v{version:apiVersion}/agents")]
[ApiAudit(Sections.Agents)]
[AuditDisplayName(Sections.MasterApi)]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<AgentsApiNewController>))]
public class AgentsApiNewController : AbstractApiController
{
    /// <summary>
    /// Used for create, update and delete, and for reading the agent back after creation.
    /// </summary>
    private readonly IAgentListService _agentService;
    /// <summary>
    /// Used for listing and lookup by id, which also feed the access-group checks in Update and
    /// Delete and the name lookup for auditing.
    /// </summary>
    private readonly IAgentFacadeListService _agentFacadeService;
    private readonly IMapper _mapper;
    /// <summary>
    /// Audit records from the base helpers use MasterApi as their section, matching
    /// AuditDisplayName rather than the Agents section of the class-level ApiAudit attribute.
    /// </summary>
    protected override Sections Section => Sections.MasterApi;
    
    public AgentsApiNewController(
        IAgentListService agentService,
        IAgentFacadeListService agentFacadeService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IMapper mapper) : base(
            auditService,
            accessGroupsService,
            user,
            featureManager)
    {
        _agentService = agentService;
        _agentFacadeService = agentFacadeService;
        _mapper = mapper;
    }

    /// <summary>
    /// Gets a list of agents
    /// </summary>
    /// <param name="request">Parameters for filtering a list of agents</param>
    [HttpGet]
    [PermissionAuthorize(PermissionEnum.AgentsRead)]
    [ProducesResponseType(typeof(AgentListResponse), 200)]
    public async Task<IActionResult> List([FromQuery] AgentListRequest request)
    {
        // Invalid query parameters return an audited 400 with object name "MasterApi.List" instead
        // of the exception that BaseRequestValidationAsync would throw.
        if (!ModelState.IsValid)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<AgentFacadeListFilter>(request);
        var agents = await _agentFacadeService.ListAsync(filter);
        // Only the Items of the facade result are returned.
        var response = new AgentListResponse(_mapper.Map<List<AgentListResponseItem>>(agents.Items));
        return Ok(response);
    }

    /// <summary>
    /// Gets information about an agent by ID
    /// </summary>
    /// <param name="id">Master ID of the agent</param>
    [HttpGet]
    [Route("{id}")]
    [PermissionAuthorize(PermissionEnum.AgentsRead)]
    [ProducesResponseType(typeof(AgentDetailsResponse), 200)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        // The AgentsRead permission attribute is the only check on this action; there is no
        // access-group check.
        var agentModel = await _agentFacadeService.GetByIdAsync(id);
        var response = _mapper.Map<AgentDetailsResponse>(agentModel);
        return Ok(response);
    }

    /// <summary>
    /// Creates a new agent
    /// </summary>
    /// <param name="request">Parameters for creating new agent</param>
    /// <param name="fields">Comma separated string of property names to be returned. All without case sensitivity.</param>
    [HttpPost]
    [PermissionAuthorize(PermissionEnum.AgentEdit)]
    [ApiAudit(false, LoggableAction.None, null, "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] AgentCreateRequest request, string fields)
    {
        // Throws on an invalid body, an unknown access group or missing rights, and those
        // exceptions reach the controller's exception filter.
        await BaseRequestValidationAsync(PermissionEnum.AgentEdit, LoggableAction.Add, request.AccessGroupId);

        // Credentials are required only when WithCredential is set; otherwise Login and Password
        // are not checked.
        if (request.WithCredential)
        {
            if (string.IsNullOrEmpty(request.Login) || string.IsNullOrEmpty(request.Password))
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.Add, "Login and password should not be empty");
            }
        }

        if(request.NotificationStatuses is not null)
        {
            foreach (var notificationStatus in request.NotificationStatuses)
            {
                // Each status must parse as a NotificationStatus name or number. The first unknown
                // value ends the request with a 400, and an empty list passes.
                if (!Enum.TryParse<NotificationStatus>(notificationStatus, out _))
                {
                    return await ReturnBadRequestAuditAsync(LoggableAction.Add, "Notification status " + notificationStatus + " does not exist");
                }
            }
        }
        
        var model = _mapper.Map<AgentModelNew>(request);
        var createdId = await _agentService.CreateAsync(model);
        // Reads the new agent back with the second argument set to true and maps it to the detail
        // shape that is returned.
        var createdAgent = _mapper.Map<AgentDetailsResponse>(await _agentService.GetByIdAsync(createdId.Value, true));
        // skipDefaultRoute is true because the API template already contains "api/v2". With id 42
        // the headers read "GET {base}/api/v2/agents/42" and "{base}/AgentFacades/Details/42".
        SetCreatedLocations(createdId, "api/v2/agents", "AgentFacades/Details", true);
        // Stored under the name "createdId", which this action's ApiAudit template reads.
        AuditVar(createdId);
        
        // Returns 200 with either the whole agent or only the properties listed in fields.
        return CreatedResponseExtensions.CreatedResponse(createdAgent, fields);
    }

    /// <summary>
    /// Updates existing agent
    /// </summary>
    /// <param name="id">Master ID of the agent</param>
    /// <param name="request">Parameters for updating existing agent</param>
    [HttpPut]
    [Route("{id}")]
    [PermissionAuthorize(PermissionEnum.AgentModify)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] AgentUpdateRequest request)
    {
        // Permission is checked twice, against the group requested in the body and against the
        // agent's current group. Moving an agent therefore needs rights in both groups.
        await BaseRequestValidationAsync(PermissionEnum.AgentModify, LoggableAction.Edit, request.AccessGroupId);
        var existingAgent = await _agentFacadeService.GetByIdAsync(id);
        await CheckPermissionAsync(existingAgent.AccessGroupId, PermissionEnum.AgentModify, LoggableAction.Edit);

        if (request.WithCredential)
        {
            if (string.IsNullOrEmpty(request.Login) || string.IsNullOrEmpty(request.Password))
            {
                return await ReturnBadRequestAuditAsync(LoggableAction.Edit, "Login and password should not be empty");
            }
        }

        if (request.NotificationStatuses is not null)
        {
            foreach (var notificationStatus in request.NotificationStatuses)
            {
                if (!Enum.TryParse<NotificationStatus>(notificationStatus, out _))
                {
                    return await ReturnBadRequestAuditAsync(LoggableAction.Edit, "Notification status " + notificationStatus + " does not exist");
                }
            }
        }
        
        var model = _mapper.Map<AgentModelEdit>(request);
        // The route id overwrites whatever the mapping produced, so the body cannot direct the
        // update at a different agent.
        model.Id = id;
        await _agentService.UpdateAsync(model);
        return Ok();
    }

    /// <summary>
    /// Deletes existing agent
    /// </summary>
    /// <param name="id">Master ID of the agent</param>
    [HttpDelete]
    [Route("{id}")]
    [PermissionAuthorize(PermissionEnum.AgentRemove)]
    [ApiAudit(false, LoggableAction.None, null, null, "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is read before the delete, while the agent still exists, and stored as
        // "objName" for the audit template.
        var objName = await GetObjectNameByIdAsync(id.ToString());
        AuditVar(objName);
        var model = await _agentFacadeService.GetByIdAsync(id);
        // The access-group check uses the group stored on the agent.
        await CheckPermissionAsync(model.AccessGroupId, PermissionEnum.AgentRemove, LoggableAction.Delete);
        await _agentService.DeleteByIdAsync(id);
        return Ok();
    }
    
    public override async Task<string> GetObjectNameByIdAsync(string id)
    {
        // A blank id gives null. Any other id must parse as a long or long.Parse throws, and a
        // missing agent yields null.
        return string.IsNullOrWhiteSpace(id)
            ? null
            : (await _agentFacadeService.GetByIdAsync(long.Parse(id)))?.Name;
    }
}
