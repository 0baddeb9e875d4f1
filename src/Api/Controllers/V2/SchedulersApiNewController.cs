/*
 * Serves the version 2.0 scheduler endpoints: list, read, create, update and delete, each guarded
 * by a permission attribute and audited. Write actions first run base validation and access-group
 * permission checks. ValidateSchedulerRequest then enforces the work or workflow choice and checks
 * that the related entities exist. Requests are mapped with AutoMapper to service models, passed
 * to the scheduler service, and mapped back to responses. Check failures are thrown as exceptions
 * that leave the action through the class-level exception filter, while simple input errors return
 * audited bad requests.
 */
using Asp.Versioning;
using AutoMapper;
using Master.Api.Extensions;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.FeatureManagement;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Exceptions;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Requests.V2.Schedulers;
using EVVIVIO.Master.Contracts.Responses.V2.Schedulers;

namespace Master.Api.Controllers.V2
{
    /// <summary>
    /// Scheduler API controller
    /// </summary>
    [ApiVersion("2.0")]
    [AuditDisplayName(Sections.SchedulersOld)]
    [Route("api/v{version:apiVersion}/schedulers")]
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [ServiceFilter(typeof(ApiExceptionFilterAttribute<SchedulersApiNewController>))]
    [ApiController]
    [ApiAudit(Sections.Schedulers)]
    public class SchedulersApiNewController : AbstractApiController
    {
        /// <summary>
        /// Scheduler service used for reads, writes and display-name lookups.
        /// </summary>
        private readonly ISchedulerListService _schedulerService;
        /// <summary>
        /// Despite its type name, this service is used here to look up schedule definitions by id.
        /// </summary>
        private readonly IScheduleTypeService _scheduleDefinitionService;
        private readonly IMapper _mapper;
        private readonly IWorkDefinitionListService _workDefinitionListService;
        private readonly IWorkflowListService _workflowListService;

        protected override Sections Section => Sections.SchedulersOld;

        /// <summary>
        /// Scheduler controller
        /// </summary>
        public SchedulersApiNewController(ISchedulerListService schedulerService,
            IScheduleTypeService scheduleDefinitionService, IAuthorizationService authorizationService, IAccessGroupsService accessGroupsService, IAuditService auditService, IMasterUser user,
            IFeatureManager featureManager, IWorkDefinitionListService workDefinitionListService, IWorkflowListService workflowListService, IMapper mapper)
            : base(auditService, accessGroupsService, user, featureManager)
        {
            _schedulerService = schedulerService;
            _scheduleDefinitionService = scheduleDefinitionService;
            _workDefinitionListService = workDefinitionListService;
            _workflowListService = workflowListService;
            _mapper = mapper;
        }

        /// <summary>
        /// Get specified scheduler list
        /// </summary>
        /// <returns>Scheduler list response</returns>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(SchedulerListResponse))]
        [PermissionAuthorize(PermissionEnum.SchedulersOldView)]
        public async Task<IActionResult> List([FromQuery] SchedulerListRequest request)
        {
            // Invalid query binding stops here with an audited bad request listing the validation
            // errors, so no query runs.
            if (!ModelState.IsValid)
                return await ReturnBadRequestAuditAsync(nameof(List), GetValidationErrors());

            var schedulerFilter = _mapper.Map<SchedulerListFilter>(request);

            // Offset 0 and int.MaxValue as the size mean this endpoint does no paging of its own.
            // Only list.Items is mapped into the response.
            var list = await _schedulerService.ListAsync(schedulerFilter,
                [], 0, int.MaxValue);

            var schedulersList = _mapper.Map<List<SchedulerListResponseItem>>(list.Items);

            return Ok(new SchedulerListResponse(schedulersList));
        }

        /// <summary>
        /// Get specified scheduler info
        /// </summary>
        /// <param name="id">Scheduler id</param>
        /// <returns>Found scheduler</returns>
        [HttpGet("{id}")]
        [ProducesResponseType(200, Type = typeof(SchedulerDetailsResponse))]
        [PermissionAuthorize(PermissionEnum.SchedulersOldView)]
        public async Task<IActionResult> GetById([BindRequired] int id)
        {
            // Runs before the read, so a missing id becomes an ItemNotFoundException naming the
            // id, and a user without access to the scheduler's group is stopped before any data is
            // mapped.
            await CheckSchedulerAccessAsync(id, PermissionEnum.SchedulersOldView, LoggableAction.ReadDetails);

            var scheduler = await _schedulerService.GetByIdAsync(id);

            var response = _mapper.Map<SchedulerDetailsResponse>(scheduler);

            return Ok(response);
        }

        /// <summary>
        /// Create new scheduler
        /// </summary>
        /// <returns>Created scheduler</returns>
        [HttpPost]
        [PermissionAuthorize(PermissionEnum.SchedulersOldAdd)]
        [ApiAudit(changedObjectTemplate: "{Locals[\"createdId\"]}")]
        public async Task<IActionResult> Create([FromBody] SchedulerCreateRequest request, string? fields)
        {
            await BaseRequestValidationAsync(PermissionEnum.SchedulersOldAdd, LoggableAction.New, request.AccessGroupId);

            // 0 is treated as "not supplied" and rejected before any lookup, because a definition
            // id left out of the JSON body binds to 0.
            if (request.ScheduleDefinitionId == 0)
                return await ReturnBadRequestAuditAsync(LoggableAction.New, "ScheduleDefinitionId is not defined");

            // The permission is checked against the access group the new scheduler will belong to.
            await CheckPermissionAsync(request.AccessGroupId, PermissionEnum.SchedulersOldAdd, LoggableAction.New);
            // The schedule definition is checked here and again inside ValidateSchedulerRequest,
            // so create performs two existence lookups for it.
            await CheckScheduleDefinitionExistsAsync(request.ScheduleDefinitionId);

            var checkResult = await ValidateSchedulerRequest(LoggableAction.New.ToString(), request);
            // Only a BadRequestObjectResult stops the action; any other result, including the
            // OkResult returned on success, lets it continue.
            if (checkResult is BadRequestObjectResult errorMessage)
                return errorMessage;

            var scheduler = _mapper.Map<SchedulerModelCreate>(request);

            try
            {
                var createdId = await _schedulerService.CreateAsync(scheduler);
                // The new id is read back to return the full stored scheduler rather than echoing
                // the request.
                var response = _mapper.Map<SchedulerDetailsResponse>(await _schedulerService.GetByIdAsync(createdId));

                SetCreatedLocations(createdId, "schedulers", "Schedulers");
                // Stores the new id under "createdId", the key named in the ApiAudit
                // changedObjectTemplate on this action.
                this.AuditVar(createdId, nameof(createdId));
                return response.CreatedResponse(fields);
            }
            catch (ItemNotFoundException e)
            {
                // An ItemNotFoundException from creation or the read-back becomes a plain 400 with
                // its message, without going through the audited bad-request helper.
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Update existing scheduler
        /// </summary>
        /// <param name="request">Json scheduler body</param>
        /// <param name="id">Scheduler id</param>
        /// <returns>Updated scheduler</returns>
        [HttpPut("{id}")]
        [PermissionAuthorize(PermissionEnum.SchedulersOldEdit)]
        public async Task<IActionResult> Update([BindRequired] long id, [FromBody] SchedulerUpdateRequest request)
        {
            await BaseRequestValidationAsync(PermissionEnum.SchedulersOldEdit, LoggableAction.Edit, request.AccessGroupId);

            if (request.ScheduleDefinitionId == 0)
                return await ReturnBadRequestAuditAsync(LoggableAction.Edit, "ScheduleDefinitionId is not defined");

            // Loads the existing scheduler and checks permission on both its current and requested
            // access group. It checks the definition only if the request changes it.
            await CheckAccessAsync(id, PermissionEnum.SchedulersOldEdit, LoggableAction.Edit, request.ScheduleDefinitionId,
                request.AccessGroupId);

            var checkResult = await ValidateSchedulerRequest(LoggableAction.Edit.ToString(), request);
            if (checkResult is BadRequestObjectResult errorMessage)
                return errorMessage;

            var scheduler = _mapper.Map<SchedulerModelEdit>(request);
            // The id from the route overwrites whatever the mapping produced, so the body cannot
            // redirect the update to another scheduler.
            scheduler.Id = id;

            await _schedulerService.UpdateAsync(scheduler);
            return Ok();
        }

        /// <summary>
        /// Delete specified scheduler
        /// </summary>
        /// <param name="id">Scheduler Id</param>
        [HttpDelete("{id}")]
        [PermissionAuthorize(PermissionEnum.SchedulersOldDelete)]
        [ApiAudit(changedObjectNameTemplate: "{Locals[\"objName\"]}")]
        public async Task<IActionResult> Delete([BindRequired] long id)
        {
            // The name is read before deletion, while the scheduler still exists, and stored under
            // "objName" for the ApiAudit changedObjectNameTemplate. It runs before the access check, so a
            // missing id fails here with the service's own error.
            this.AuditVar(await GetObjectNameByIdAsync(id.ToString()), "objName");

            // For delete, an access-group failure is turned into NotAuthorizedException inside
            // CheckSchedulerAccessAsync.
            await CheckSchedulerAccessAsync(id, PermissionEnum.SchedulersOldDelete, LoggableAction.Delete);

            await _schedulerService.DeleteAsync(id);

            return Ok();
        }

        /// <summary>
        /// Example: the stored definition is 5. A request with 5 triggers no definition lookup. A
        /// request with 7 looks up 7 and throws RelatedEntityNotExistsException if it is missing.
        /// </summary>
        private async Task CheckAccessAsync(long schedulerId, PermissionEnum permission, LoggableAction loggableAction,
            long newScheduleDefinitionId, long? newAccessGroupId = null)
        {
            var scheduler = await CheckSchedulerAccessAsync(schedulerId, permission, loggableAction, newAccessGroupId);
            if (scheduler.ScheduleDefinitionId != newScheduleDefinitionId)
                await CheckScheduleDefinitionExistsAsync(newScheduleDefinitionId);
        }

        /// <summary>
        /// Returns the stored scheduler after permission checks. Example: if the stored group is 3
        /// and the new group is 4, both groups are checked; if the new group is null or 3, only
        /// group 3 is checked.
        /// </summary>
        private async Task<SchedulerModelEdit> CheckSchedulerAccessAsync(long schedulerId,
            PermissionEnum permission, LoggableAction loggableAction, long? newAccessGroupId = null)
        {
            try
            {
                var scheduler = await _schedulerService.GetByIdAsync(schedulerId);
                await CheckPermissionAsync(scheduler.AccessGroupId, permission, loggableAction);

                if (newAccessGroupId.HasValue && scheduler.AccessGroupId != newAccessGroupId)
                    await CheckPermissionAsync(newAccessGroupId, permission, loggableAction);

                return scheduler;
            }
            catch (ItemNotFoundException)
            {
                // Any ItemNotFoundException in the try, including one from the permission check,
                // is replaced with a message naming the scheduler id.
                throw new ItemNotFoundException($"Scheduler with the specified Id: {schedulerId} does not exist");
            }
            catch (InvalidAccessGroupException)
            {
                // Only delete turns an access-group failure into NotAuthorizedException naming the
                // current user's id; other permissions rethrow the original exception with its
                // stack intact.
                if (permission == PermissionEnum.SchedulersOldDelete)
                    throw new NotAuthorizedException("User " + _currentUser.Id + " has no permission to delete the scheduler");

                throw;
            }
        }

        /// <summary>
        /// The fetched definition is discarded because only its existence matters. A missing
        /// definition is reported as RelatedEntityNotExistsException, a related-entity error rather
        /// than a not-found on the scheduler itself.
        /// </summary>
        private async Task CheckScheduleDefinitionExistsAsync(long scheduleDefinitionId)
        {
            try
            {
                await _scheduleDefinitionService.GetByIdAsync(scheduleDefinitionId);
            }
            catch (ItemNotFoundException)
            {
                throw new RelatedEntityNotExistsException($"Schedule definition with the specified Id: {scheduleDefinitionId} does not exist");
            }
        }

        /// <summary>
        /// Field rules give audited bad-request results, while missing related entities are thrown
        /// as RelatedEntityNotExistsException. Callers must therefore handle both outcomes.
        /// </summary>
        private async Task<IActionResult> ValidateSchedulerRequest(string methodName, SchedulerApiModel? request)
        {
            if (request is not null)
            {
                // Exactly one target is allowed: a scheduler runs either a work definition or a
                // workflow schema.
                if ((!request.WorkDefinitionId.HasValue && !request.WorkflowSchemaId.HasValue))
                    return await ReturnBadRequestAuditAsync(methodName, "Either \"WorkDefinitionId\" or \"WorkflowSchemaId\" is required");

                if (request.WorkDefinitionId.HasValue && request.WorkflowSchemaId.HasValue)
                    return await ReturnBadRequestAuditAsync(methodName, "\"ScheduleDefinition\" cannot have both \"WorkDefinitionId\" and \"WorkflowSchemaId\"");

                // Accepts offsets from -12 through 14 inclusive. For example, 14 and -12 pass,
                // while 15 and -13 are rejected.
                if (request.AuthorTimeZoneOffset is < -12 or > 14)
                    return await ReturnBadRequestAuditAsync(methodName, "Incorrect \"TimeZoneOffset\"");
            }

            if (request.WorkDefinitionId.HasValue)
            {
                var workDefinitionId = request.WorkDefinitionId.Value;
                // The work definition and workflow schema checks each run only for the id that is
                // present, so at most one of them runs after the rules above.
                var doesWorkDefinitionExists = await _workDefinitionListService.CheckIfExistsAsync(workDefinitionId);

                if (!doesWorkDefinitionExists)
                    throw new RelatedEntityNotExistsException("WorkDefinition with the specified Id does not exist");
            }

            if (request.WorkflowSchemaId.HasValue)
            {
                var workflowSchemaId = request.WorkflowSchemaId.Value;
                var doesWorkflowSchemaExists = await _workflowListService.CheckIfExistsAsync(workflowSchemaId);

                if (!doesWorkflowSchemaExists)
                    throw new RelatedEntityNotExistsException("WorkflowSchema with the specified Id does not exist");
            }

            // Runs for every request that gets this far, whatever the target type.
            var doesScheduleDefinitionExists = await _scheduleDefinitionService.CheckIfExistsAsync(request.ScheduleDefinitionId);

            if (!doesScheduleDefinitionExists)
                throw new RelatedEntityNotExistsException("ScheduleDefinition with the specified Id does not exist");


            // The OkResult is only a success sentinel for the callers' type check and is never
            // sent to the client.
            return Ok();
        }

        /// <inheritdoc cref="AbstractApiController.GetObjectNameByIdAsync"/>
        public override async Task<string?> GetObjectNameByIdAsync(string id)
        {
            // long.Parse throws FormatException for a non-numeric id and OverflowException for a
            // value outside the long range.
            var sheduler = await _schedulerService.GetByIdAsync(long.Parse(id));

            if (sheduler is null) return null;

            var scheduleDefinition = await _scheduleDefinitionService.GetByIdAsync(sheduler.ScheduleDefinitionId);
            var shedulerDefinition = scheduleDefinition.Name;

            // Each name is fetched only when its id is set. Otherwise it stays null, and the
            // format below treats it as absent.
            var workDefinition = sheduler.WorkDefinitionId is not null
                ? (await _workDefinitionListService.GetByIdAsync((long)sheduler.WorkDefinitionId, includeOperationTypes: false)).Name
                : null;

            var workflowSchema = sheduler.WorkflowSchemaId is not null
                ? (await _workflowListService.GetByIdAsync((long)sheduler.WorkflowSchemaId)).Name
                : null;


            // Builds the audit display name. Example: definition "Daily" with work "Backup" gives
            // "Daily with work Backup". A definition alone gives just "Daily". Whitespace-only
            // names count as absent.
            var workPattern =
                $"{shedulerDefinition}{(!string.IsNullOrWhiteSpace(workDefinition) || !string.IsNullOrWhiteSpace(workflowSchema) ? " with" : "")}{(string.IsNullOrWhiteSpace(workDefinition) ? "" : " work " + workDefinition)}{(string.IsNullOrWhiteSpace(workflowSchema) ? "" : " workflow " + workflowSchema)}";

            return workPattern;
        }
    }
}
