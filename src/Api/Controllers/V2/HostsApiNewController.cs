/*
 * Exposes version 2.0 host endpoints under api/v{version}/hosts for listing, reading, creating,
 * updating and deleting hosts. Each action is gated by a permission attribute and recorded by the
 * API audit attributes. Reads go through the facade list service and writes go through the host
 * service, with AutoMapper converting between request, model and response types. Create and update
 * await the base request validation, while update and delete also check permission against the
 * stored host's access group. Values put into audit locals with AuditVar fill placeholders in each
 * action's ApiAudit template.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Extensions;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.AspNetCore;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using EVVIVIO.Master.Contracts.Requests.V2.Hosts;
using EVVIVIO.Master.Contracts.Responses.V2.Hosts;

namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[AuditDisplayName(Sections.Host)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<HostsApiNewController>))]
[ApiController]
[ApiAudit(Sections.API_Default)]
[Route("api/v{version:apiVersion}/hosts")]
public class HostsApiNewController : AbstractApiController
{
    private readonly IHostListService _hostService;
    /// <summary>
    /// The facade service serves the list, details, pre-update and pre-delete lookups; _hostService
    /// handles create, update, delete and the read-back after create.
    /// </summary>
    private readonly IHostFacadeListService _hostFacadeService;
    private readonly IMapper _mapper;

    protected override Sections Section => Sections.Host;

    public HostsApiNewController(
        IHostListService hostService,
        IHostFacadeListService hostFacadeService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IMapper mapper)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _hostService = hostService;
        _hostFacadeService = hostFacadeService;
        _mapper = mapper;
    }

    [HttpGet]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(HostListResponse))]
    [PermissionAuthorize(PermissionEnum.List)]
    public async Task<IActionResult> List([FromQuery] HostListRequest request)
    {
        if (ModelState.IsValid is false)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<HostFacadeListFilter>(request);

        // The request carries no paging: the call passes an empty collection, 0 and int.MaxValue,
        // and only the returned Items are mapped into the response.
        var hosts = await _hostFacadeService.ListAsync(filter, [], 0, int.MaxValue);

        var hostFacades = hosts;
        var response = _mapper.Map<List<HostListResponseItem>>(hostFacades.Items);
        return Ok(new HostListResponse(response));
    }

    [HttpGet("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(HostDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.List)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        var hostModel = await _hostFacadeService.GetByIdAsync(id);
        var response = _mapper.Map<HostDetailsResponse>(hostModel);
        return Ok(response);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.Create)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] HostCreateRequest request, string? fields)
    {
        await BaseRequestValidationAsync(PermissionEnum.Create, LoggableAction.Create, request.AccessGroupId);

        // Only negative values are rejected here; a limit of 0 is accepted.
        if (request.AgentsLimit < 0)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Create, "Agents limit should be greater 0");
        }

        var model = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host.HostModelNew>(request);
        var createdId = await _hostService.CreateAsync(model);

        // createdId is nullable, so .Value throws if the service returned no id; the host is read
        // back so the response body is built from the re-read model rather than from the request.
        var hostModel = await _hostService.GetByIdAsync(createdId.Value);
        var response = _mapper.Map<HostDetailsResponse>(hostModel);

        SetCreatedLocations(createdId, "api/v2/hosts", "HostFacades/Details", true);
        // Fills Locals["createdId"], which the changedObjectTemplate on this action reads.
        this.AuditVar(createdId, "createdId");

        return response.CreatedResponse(fields);
    }

    [HttpPut("{id}")]
    [PermissionAuthorize(PermissionEnum.Edit)]
    [ApiAudit(successCommentTemplate: "User {UserDisplay}{IpDisplay} updated {ObjectDisplayFull}{SectionDisplay}.{\n        (Locals[\"agentsLimitChanged\"] != null ? \" AgentsLimit changed from \" + Locals[\"oldAgentsLimit\"] + \" to \" + Locals[\"newAgentsLimit\"] + \".\" : \"\")\n    }")]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] HostUpdateRequest request)
    {
        await BaseRequestValidationAsync(PermissionEnum.Edit, LoggableAction.Edit, request.AccessGroupId);

        if (request.AgentsLimit < 0)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Edit, "Agents limit should be greater 0");
        }

        // The stored host is loaded before UpdateAsync so that its access group can be
        // permission-checked and its old AgentsLimit is still at hand for the audit comment. Both
        // the request's access group and the existing group are therefore checked.
        var existingHost = await _hostFacadeService.GetByIdAsync(id);
        await CheckPermissionAsync(existingHost.AccessGroupId, PermissionEnum.Edit, LoggableAction.Edit);
        var model = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.Host.HostModelEdit>(request);
        model.Id = id;
        await _hostService.UpdateAsync(model);

        // These locals are set only when the limit changes, so the template's null test adds
        // nothing otherwise; for a limit going from 5 to 10 the comment ends with " AgentsLimit
        // changed from 5 to 10."
        if (existingHost.AgentsLimit != request.AgentsLimit)
        {
            this.AuditVar(true, "agentsLimitChanged");
            this.AuditVar(existingHost.AgentsLimit, "oldAgentsLimit");
            this.AuditVar(request.AgentsLimit, "newAgentsLimit");
        }

        return Ok();
    }

    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.Delete)]
    [ApiAudit(changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is read first, before the permission lookup or the delete, so the
        // changedObjectNameTemplate has the host name.
        this.AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");

        var host = await _hostFacadeService.GetByIdAsync(id);
        await CheckPermissionAsync(host.AccessGroupId, PermissionEnum.Delete, LoggableAction.Delete);

        var result = await _hostService.DeleteByIdAsync(id);

        // Dependencies reported in the delete result become a ReferencesFoundException listing the
        // dependent agents, instead of the 200 response.
        if (result.HasAnyDependencies)
        {
            throw new ReferencesFoundException(ReferenceType.Agent, result.DependentAgents);
        }

        return Ok();
    }

    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A blank id gives null. Any other id goes through long.Parse, which throws
        // FormatException on non-numeric text, and a null host also gives null through ?.Name.
        return string.IsNullOrWhiteSpace(id) ? null : (await _hostFacadeService.GetByIdAsync(long.Parse(id)))?.Name;
    }
}
