/*
 * Provides versioned, bearer-authenticated list, read, create, update and delete endpoints for RPA
 * parameters. Writes first check the request's access group through BaseRequestValidationAsync,
 * then validate the body, map it to a business model and call the parameter service. GetById hides
 * secret-typed parameters, so those are only served by the secret parameters controller. AuditVar
 * places the created id or the deleted object's name where the ApiAudit templates on Create and
 * Delete read them.
 */
using Asp.Versioning;
using AutoMapper;
using FluentValidation;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Controllers;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.RpaParameters;
using EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;
using IMapper = AutoMapper.IMapper;

namespace Master.Api.Controllers.V2;

[ApiVersion("2.0")]
[AuditDisplayName(Sections.ApiV2RpaParameters)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<RpaParametersApiNewController>))]
[ApiController]
[ApiAudit(Sections.ApiCall)]
[Route("api/v{version:apiVersion}/parameters")]
public class RpaParametersApiNewController : AbstractApiController
{
    private readonly IRpaParameterListService _parameterService;
    private readonly IMapper _mapper;
    private readonly IValidator<RpaParameterApiModel> _validator;
    
    protected override Sections Section => Sections.ApiV2RpaParameters;

    public RpaParametersApiNewController(
        IRpaParameterListService parameterService,
        IAuditService auditService,
        IMasterUser user,
        Microsoft.FeatureManagement.IFeatureManager featureManager,
        IMapper mapper, 
        IAccessGroupsService accessGroupsService,
        IValidator<RpaParameterApiModel> validator) 
        : base(auditService, accessGroupsService, user, featureManager)
    {
        _parameterService = parameterService;
        _mapper = mapper;
        _validator = validator;
    }

    [HttpGet]
    [ProducesResponseType(200, Type = typeof(RpaParameterListResponse))]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterView)]
    public async Task<IActionResult> List([FromQuery] RpaParameterListRequest request)
    {
        // Query-string binding errors are answered with an audited 400 before any filter is
        // mapped.
        if (!ModelState.IsValid)
        {
            return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());
        }

        var filter = _mapper.Map<RpaParameterListFilter>(request);
        // No paging values come from the request. The service is called with an empty collection,
        // 0 and int.MaxValue, and every item in result.Items is mapped into the response.
        var result = await _parameterService.ListAsync(filter, [], 0, int.MaxValue);

        var response = _mapper.Map<List<RpaParameterListResponseItem>>(result.Items);

        return Ok(new RpaParameterListResponse(response));
    }

    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(RpaParameterDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterView)]
    public async Task<IActionResult> GetById([BindRequired] int id)
    {
        var parameter = await _parameterService.GetByIdAsync(id);

        // Parameters with a secret type answer 404 here so this endpoint never returns them.
        if (parameter != null &&
            RpaParameters.SecretTypes.Contains(parameter.Type))
        {
            // Do not allow fetching secrets
            return NotFound();
        }
        
        var response = _mapper.Map<RpaParameterDetailsResponse>(parameter);

        return Ok(response);
    }

    [HttpPost]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterCreate)]
    [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
    public async Task<IActionResult> Create([FromBody] RpaParameterCreateRequest request, string? fields)
    {
        // The access group named in the request is checked first. The single validator for the
        // shared api model type then checks the body, and all its messages are joined with ", "
        // into one audited 400.
        await BaseRequestValidationAsync(PermissionEnum.ApiV2RpaParameterCreate, LoggableAction.Create, request.AccessGroupId);
        var validationResult = await _validator.ValidateAsync(request);

        if (!validationResult.IsValid)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Create,
                string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }
        
        var parameter = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters.RpaParameterModelCreate>(request);
        // The new id is read back through GetByIdAsync, so the 201 body carries the record as the
        // service returns it rather than the request.
        var createdId = await _parameterService.CreateAsync(parameter);
        var result = _mapper.Map<RpaParameterDetailsResponse>(await _parameterService.GetByIdAsync(createdId));

        SetCreatedLocations(createdId, "parameters", "RpaParameters");
        
        // Stores the id under the key read by this action's changedObjectTemplate, so the audit
        // entry names the created parameter.
        this.AuditVar(createdId, "createdId");
        return result.CreatedResponse(fields);
    }

    [HttpPut("{id}")]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterEdit)]
    public async Task<IActionResult> Update([BindRequired] long id, [FromBody] RpaParameterUpdateRequest request)
    {
        await BaseRequestValidationAsync(PermissionEnum.ApiV2RpaParameterEdit, LoggableAction.Edit, request.AccessGroupId);
        var validationResult = await _validator.ValidateAsync(request);

        if (!validationResult.IsValid)
        {
            return await ReturnBadRequestAuditAsync(LoggableAction.Edit,
                string.Join(", ", validationResult.Errors.Select(x => x.ErrorMessage)));
        }

        // Loads the stored record so permission is also checked against the access group it
        // belongs to now, not only the group in the request. This check runs before any mapping or
        // write.
        var existing = await _parameterService.GetByIdAsync(id);
        await CheckPermissionAsync(existing.AccessGroupId, PermissionEnum.ApiV2RpaParameterEdit, LoggableAction.Edit);

        var parameter = _mapper.Map<EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters.RpaParameterModelEdit>(request);
        // The route id is set after mapping, so it wins over any id the mapping filled in.
        parameter.Id = id;
        
        await _parameterService.UpdateAsync(parameter);
        return Ok();
    }

    [HttpDelete("{id}")]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterDelete)]
    [ApiAudit(changedObjectNameTemplate: "{Locals[\"objName\"]}")]
    public async Task<IActionResult> Delete([BindRequired] long id)
    {
        // The name is looked up before DeleteAsync, while the record still exists, and is stored
        // under the key the changedObjectNameTemplate reads.
        this.AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");
        var existing = await _parameterService.GetByIdAsync(id);
        // Permission is checked against the stored record's access group before the delete is
        // issued.
        await CheckPermissionAsync(existing.AccessGroupId, PermissionEnum.ApiV2RpaParameterDelete, LoggableAction.Delete);
        await _parameterService.DeleteAsync(id);
        return Ok();
    }

    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A blank id gives null without a lookup. long.Parse throws on text that is not an integer
        // in range, and a missing record yields null through parameter?.Key.
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var parameter = await _parameterService.GetByIdAsync(long.Parse(id));
        return parameter?.Key;
    }
}
