using Asp.Versioning;
using AutoMapper;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Contracts.Requests.V2.DataQueueItems;
using EVVIVIO.Master.Contracts.Responses.V2.DataQueueItems;

namespace Master.Api.Controllers.V2;

/// <summary>
/// New API controller for data queues operations (v2 API)
/// </summary>
[ApiVersion("2.0")]
[Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
[ServiceFilter(typeof(ApiExceptionFilterAttribute<DataQueueApiNewController>))]
[ApiController]
[AuditDisplayName(Sections.Units)]
[Route("api/v{version:apiVersion}/dataQueues")]
public class DataQueueApiNewController : AbstractApiController
{
    private readonly IDataQueueItemsService _dataQueueItemsService;
    private readonly IDataQueuesService _dataQueuesService;
    private readonly IMapper _mapper;
    private readonly FluentValidation.IValidator<DataQueueItemCloneRequest> _validator;
    private readonly IAuthorizationService _authorizationService;

    protected override Sections Section => Sections.Units;

    public DataQueueApiNewController(
        IDataQueueItemsService dataQueueItemsService,
        IDataQueuesService dataQueuesService,
        IMapper mapper,
        IMasterUser user,
        FluentValidation.IValidator<DataQueueItemCloneRequest> validator,
        IAuditService auditService,
        IFeatureManager featureManager,
        IAuthorizationService authorizationService,
        IAccessGroupsService accessGroupsService) : base(
        auditService,
        accessGroupsService,
        user,
        featureManager)
    {
        _dataQueueItemsService = dataQueueItemsService;
        _dataQueuesService = dataQueuesService;
        _mapper = mapper;
        _validator = validator;
        _authorizationService = authorizationService;
    }

    /// <summary>
    /// Clone data queue item (V2 API)
    /// </summary>
    /// <param name="queueId">Data queue identifier</param>
    /// <param name="id">Data queue item identifier to clone</param>
    /// <param name="request">Clone request parameters</param>
    /// <returns>Clone operation result with new item ID</returns>
    [HttpPost("{queueId}/items/{id}/clone")]
    [FeatureGate("UseNewMethodForCloningDataQueueItem")]
    [ProducesResponseType(200, Type = typeof(CloneDataQueueItemResponse))]
    [PermissionAuthorize(PermissionEnum.CreateDataQueue)]
    public async Task<IActionResult> CloneDataQueueItem(
        [BindRequired] long queueId,
        [BindRequired] long id,
        [FromBody] DataQueueItemCloneRequest request)
    {
        // Per-queue authorization runs before validating the body. An unknown queue or missing
        // permission therefore throws even when the request is also invalid, and the exception
        // filter turns the throw into a response.
        await CheckPermissionsAsync(queueId, PermissionEnum.CreateDataQueue);
        if ((await _dataQueueItemsService.GetQueueItemAsync(id))?.DataQueueId != queueId)
        {
            throw new ItemNotFoundException($"Could not find any dataQueue item by Id: {id} in dataQueue {queueId}");
        }

        // FluentValidation runs synchronously here. Errors return 400 as a plain list of messages,
        // without property names.
        var validationResult = _validator.Validate(request);
        if (!validationResult.IsValid)
        {
            return BadRequest(validationResult.Errors.Select(x => x.ErrorMessage));
        }

        // The item id comes from the route and is set after mapping, so it always wins over any
        // value the mapper might set from the request. The queueId is used only for the permission
        // check and to refuse an item of another queue, and is not passed to the clone.
        var cloneModel = _mapper.Map<DataQueueItemModelCloneV2>(request);
        cloneModel.OriginalDataQueueItemId = id;

        var result = await _dataQueueItemsService.CloneQueueItemAsync(cloneModel);

        // NewDataQueueItemId is whatever the service returns as the new item's identifier.
        return Ok(new CloneDataQueueItemResponse { NewDataQueueItemId = result });
    }

    /// <summary>
    /// The class-level PermissionAuthorize attribute does not see the specific queue. This
    /// resource-based check passes the loaded queue so the policy can evaluate access for that
    /// queue.
    /// </summary>
    private async Task CheckPermissionsAsync(long queueId, PermissionEnum permission)
    {
        // A missing queue surfaces as ItemNotFoundException rather than an authorization failure.
        DataQueue queue = await _dataQueuesService.GetQueueByIdAsync(queueId) ??
                             throw new ItemNotFoundException($"Could not find any dataQueue by Id: {queueId}");

        var authorizationResult =
            await _authorizationService.AuthorizeAsync(User, queue, new PermissionRequirement(permission.ToString()));

        if (!authorizationResult.Succeeded)
        {
            // Throws instead of returning Forbid so that the shared exception filter decides the
            // status code.
            throw new NotAuthorizedException();
        }
    }

    /// <summary>
    /// This controller never resolves object names by id. Callers in the base class that rely on
    /// this will fail with NotSupportedException.
    /// </summary>
    public override Task<string> GetObjectNameByIdAsync(string id)
    {
        throw new NotSupportedException();
    }
}
