/*
 * Gives read-only HTTP access, behind a feature flag and a bearer-token policy, to RPA parameters
 * whose type is one of the secret types. GetById loads a parameter through the list service,
 * returns 404 for any whose type is not secret, and maps the rest to the secret details response.
 * GetObjectNameByIdAsync turns an id string into the parameter's Key.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Attributes;
using Master.Controllers;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Contracts.Responses.V2.RpaParameters;

namespace Master.Api.Controllers.V2;

/// <summary>
/// The controller can only be reached while the named feature flag is on.
/// </summary>
[FeatureGate("RpaParametersSecretApiV2Controller")]
[ApiVersion("2.0")]
[AuditDisplayName(Sections.ApiV2RpaParametersSecret)]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<RpaParametersSecretApiNewController>))]
[ApiController]
[ApiAudit(Sections.ApiCall)]
[Route("api/v{version:apiVersion}/secretparameters")]
public class RpaParametersSecretApiNewController : AbstractAuditableApiController
{
    private readonly IRpaParameterListService _parameterService;
    private readonly IMapper _mapper;

    public RpaParametersSecretApiNewController(IRpaParameterListService parameterService, IMapper mapper)
    {
        _parameterService = parameterService;
        _mapper = mapper;
    }
    
    [HttpGet("{id}")]
    [ProducesResponseType(200, Type = typeof(RpaParameterSecretDetailsResponse))]
    [PermissionAuthorize(PermissionEnum.ApiV2RpaParameterView)]
    public async Task<IActionResult> GetById([BindRequired] int id)
    {
        // A found parameter whose type is outside RpaParameters.SecretTypes gets 404, the opposite
        // of the check in the general parameters controller. When the lookup returns null, the
        // type check is skipped and the null goes straight to the mapper.
        var parameter = await _parameterService.GetByIdAsync(id);
        if (parameter != null &&
            !RpaParameters.SecretTypes.Contains(parameter.Type))
        {
            // Only allow fetching Secret params
            return NotFound();
        }
        
        var response = _mapper.Map<RpaParameterSecretDetailsResponse>(parameter);
        return Ok(response);
    }

    public override async Task<string?> GetObjectNameByIdAsync(string? id)
    {
        // A blank id gives null without a lookup. Otherwise long.Parse throws on text that is not
        // an integer in range.
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        var parameter = await _parameterService.GetByIdAsync(long.Parse(id));
        return parameter?.Key;
    }
}
