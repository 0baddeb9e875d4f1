/*
 * Serves version 2.0 mail account endpoints under api/v{version}/mailAccounts for the list,
 * details, the default account, create, update, delete and a connectivity check. Create and update
 * bodies run through a FluentValidation validator whose failures are copied into ModelState before
 * the base request validation is awaited. Update checks permission against the stored account's
 * access group, delete passes that stored group to the base validation, and delete refuses while
 * processes still reference the account. AutoMapper converts between requests, the
 * MailAccountSettings entity and responses, and AuditVar fills locals read by the ApiAudit
 * templates.
 */
using Asp.Versioning;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Extensions;
using Master.Shared;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Localization;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.AspNetCore;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.MailAccounts;
using EVVIVIO.Master.Contracts.Responses.V2.MailAccounts;

namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[AuditDisplayName(Sections.MailAccount)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<MailAccountsApiController>))]
[ApiController]
[ApiAudit(Sections.MailAccount_Default)]
[Route("api/v{version:apiVersion}/mailAccounts")]
public class MailAccountsApiController : AbstractApiController
{
    private readonly IStringLocalizer<SharedResource> _localizer;
    private readonly IMailAccountListService _mailAccountListService;
    private readonly IMailAccountsService _mailAccountsService;
    private readonly IMailServerConnectivityService _mailServerConnectivityService;
    /// <summary>
    /// Typed on MailAccountApiModel, yet Create and Update pass their request objects to it, so
    /// both request types must be usable as that model.
    /// </summary>
    private readonly IValidator<MailAccountApiModel> _validator;
    private readonly IMapper _mapper;

    protected override Sections Section => Sections.MailAccount;

    public MailAccountsApiController(
        IStringLocalizer<SharedResource> localizer,
        IMailAccountListService mailAccountListService,
        IMailAccountsService mailAccountsService,
        IMailServerConnectivityService mailServerConnectivityService,
        IAccessGroupsService accessGroupsService,
        IAuditService auditService,
        IMasterUser user,
        IFeatureManager featureManager,
        IValidator<MailAccountApiModel> validator,
        IMapper mapper)
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _localizer = localizer;
        _mailAccountListService = mailAccountListService;
        _mailAccountsService = mailAccountsService;
        _mailServerConnectivityService = mailServerConnectivityService;
        _validator = validator;
        _mapper = mapper;
    }

    [HttpGet]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(MailAccountListResponse))]
    [PermissionAuthorize(PermissionEnum.MailAccount_List)]
    public async Task<IActionResult> List([FromQuery] MailAccountListRequest request)
    {
        if (ModelState.IsValid is false)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<MailAccountListFilter>(request);

        // No paging is taken from the request; the call passes an empty collection, 0 and
        // int.MaxValue, and only the returned Items are mapped.
        var mailAccounts = await _mailAccountListService.ListAsync(filter, [], 0, int.MaxValue);
        var response = _mapper.Map<List<MailAccountListResponseItem>>(mailAccounts.Items);
        return Ok(new MailAccountListResponse(response));
    }

    [HttpGet("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(MailAccountDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.MailAccount_List)]
    public async Task<IActionResult> GetById([BindRequired] long id)
    {
        var mailAccount = await _mailAccountListService.GetByIdOrThrowAsync(id);
        // Explicit source and destination types pin this call to the MailAccountSettings to
        // MailAccountDetailsResponse map.
        var response = _mapper.Map<MailAccountSettings, MailAccountDetailsResponse>(mailAccount);
        return Ok(response);
    }

    [HttpGet("default")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(MailAccountDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.MailAccount_List)]
    public async Task<IActionResult> GetDefault()
    {
        var mailAccount = await _mailAccountListService.GetDefaultAsync();
        // A missing default gives a 404 with a plain message, whereas the id-based lookups here
        // use GetByIdOrThrowAsync.
        if (mailAccount is null)
        {
            return NotFound("Default mail account settings not found");
        }

        var response = _mapper.Map<MailAccountSettings, MailAccountDetailsResponse>(mailAccount);
        return Ok(response);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.MailAccount_Create)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] MailAccountCreateRequest request, string? fields)
    {
        // Validator failures are added to ModelState, keyed by property name, rather than returned
        // here. The request then continues to BaseRequestValidationAsync with the Create
        // permission and the request's access group.
        var validationResult = await _validator.ValidateAsync(request);
        if (!validationResult.IsValid)
        {
            validationResult.Errors.ForEach(p => ModelState.AddModelError(p.PropertyName, p.ErrorMessage));
        }

        await BaseRequestValidationAsync(PermissionEnum.MailAccount_Create, LoggableAction.Create, request.AccessGroupId);

        var model = _mapper.Map<MailAccountSettings>(request);
        var createdId = await _mailAccountListService.CreateAsync(model);

        // The created account is reloaded so the response body reflects the stored entity.
        // createdId also fills Locals["createdId"] for the audit template.
        var mailAccount = await _mailAccountListService.GetByIdOrThrowAsync(createdId);
        var response = _mapper.Map<MailAccountDetailsResponse>(mailAccount);

        SetCreatedLocations(createdId, "mailAccounts", "MailAccounts", false);
        this.AuditVar(createdId, "createdId");

        return response.CreatedResponse(fields);
    }

    [HttpPut("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [PermissionAuthorize(PermissionEnum.MailAccount_Edit)]
    [ApiAudit(action: LoggableAction.Edit)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] MailAccountUpdateRequest request)
    {
        var validationResult = await _validator.ValidateAsync(request);
        if (!validationResult.IsValid)
        {
            validationResult.Errors.ForEach(p => ModelState.AddModelError(p.PropertyName, p.ErrorMessage));
        }

        await BaseRequestValidationAsync(PermissionEnum.MailAccount_Edit, LoggableAction.Edit, request.AccessGroupId);
        // Permission is checked both against the access group in the request body and against the
        // group the stored account already has, so the target group and the current group both go
        // through the Edit check.
        var existing = await _mailAccountListService.GetByIdOrThrowAsync(id);
        await CheckPermissionAsync(existing.AccessGroupId, PermissionEnum.MailAccount_Edit, LoggableAction.Edit);

        var model = _mapper.Map<MailAccountSettings>(request);
        // The route id overwrites whatever id the mapping produced, so the body cannot pick which
        // account is updated.
        model.Id = id;

        await _mailAccountListService.UpdateAsync(model);

        return Ok();
    }

    [HttpDelete("{id}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [PermissionAuthorize(PermissionEnum.MailAccount_Delete)]
    [ApiAudit(action: LoggableAction.Delete, changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // Delete has no body, so the stored account is loaded first and its access group is what
        // the base validation receives.
        var existing = await _mailAccountListService.GetByIdOrThrowAsync(id);
        await BaseRequestValidationAsync(PermissionEnum.MailAccount_Delete, LoggableAction.Delete, existing.AccessGroupId);

        var dependentProcesses = await _mailAccountListService.ListDependentProcessesAsync(id);
        
        // Any dependent process aborts the action before the audit name is captured and before
        // DeleteAsync runs. The exception carries the referencing processes.
        if (dependentProcesses.Count > 0)
        {
            throw new ReferencesFoundException(ReferenceType.Process, dependentProcesses);
        }

        // The name is captured before DeleteAsync, while the account can still be looked up for
        // the changedObjectNameTemplate.
        this.AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");

        await _mailAccountListService.DeleteAsync(id);

        return Ok();
    }

    [HttpPost("{id}/checkConnectivity")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(MailAccountConnectivityResponse))]
    [PermissionAuthorize(PermissionEnum.MailAccount_List)]
    public async Task<IActionResult> CheckConnectivityById([BindRequired] long id)
    {
        // The account is loaded through _mailAccountsService, not the list service, and passed
        // whole to the connectivity check.
        var mailAccount = await _mailAccountsService.GetByIdAsync(id);
        var checkResults = await _mailServerConnectivityService.CheckConnectivityAsync(mailAccount);

        // Each result pairs a protocol key with an error text. A null or empty text means success;
        // otherwise the text is used as a key into the shared localizer. For example, a pair with
        // value "" gives IsSuccess true and ErrorMessage "", and a non-empty value gives IsSuccess
        // false with its localized string.
        var response = new MailAccountConnectivityResponse
        {
            Results = checkResults.Select(p => new MailAccountConnectivityResultItem
            {
                Protocol = p.Key,
                IsSuccess = string.IsNullOrEmpty(p.Value),
                ErrorMessage = string.IsNullOrEmpty(p.Value) ? string.Empty : _localizer[p.Value]
            }).ToList()
        };

        return Ok(response);
    }

    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // Blank or non-numeric ids yield null without a lookup, unlike the hosts controller, which
        // parses with long.Parse.
        if (string.IsNullOrWhiteSpace(id) || !long.TryParse(id, out var longId))
        {
            return null;
        }

        var mailAccount = await _mailAccountListService.GetByIdOrThrowAsync(longId);
        // Falls back to a synthetic label when Username is null, so id "42" with no username gives
        // "MailAccountSettings#42".
        return mailAccount?.Username ?? $"MailAccountSettings#{longId}";
    }
}
