/*
 * Exposes schedulers over a bearer-token API: switching a scheduler on or off, listing schedulers
 * with an optional access group filter, and reading one scheduler's active flag. A status change
 * goes first to the scheduler list service, which returns the updated scheduler. The scheduler
 * service then adds, updates or removes the matching job, so stored state and jobs are kept in
 * step. Permission failures arrive as NotAuthorizedException from the services. Two actions
 * rethrow it with the current user's id, while the list helper turns it into a 403.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Master.ApiModels;
using Master.Attributes;
using Master.UserAuth.Permissions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels.Lists;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.FeatureManagement;

namespace Master.ApiControllers
{
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [Route("api/Schedulers/[action]")]
    [ServiceFilter(typeof(ApiExceptionFilterAttribute<SchedulersApiController>))]
    [ApiController]
    [AuditDisplayName(Sections.Schedulers)]
    public class SchedulersApiController : AbstractApiControllerBase
    {
        /// <summary>
        /// Adds, updates or removes the job that belongs to a scheduler.
        /// </summary>
        private readonly ISchedulerService _schedulerService;
        /// <summary>
        /// Handles status updates, lookups by id and filtered listing of schedulers.
        /// </summary>
        private readonly ISchedulerListService _schedulerListEntityService;
        /// <summary>
        /// Used only to load a scheduler's schedule definition, so that the service's permission
        /// check runs.
        /// </summary>
        private readonly IScheduleTypeService _scheduleDefinitionService;
        private readonly IAccessGroupsService _accessGroupsService;
        private readonly ILogger<SchedulersApiController> _logger;

        protected override Sections Section => Sections.Schedulers;

        public SchedulersApiController(
            ISchedulerService schedulerService,
            ISchedulerListService schedulerListEntityService,
            IScheduleTypeService scheduleDefinitionService,
            IAccessGroupsService accessGroupsService,
            ILogger<SchedulersApiController> logger,
            IAuditService auditService,
            IMasterUser user,
            IFeatureManager featureManager) : base(
            auditService,
            user,
            featureManager)
        {
            _schedulerService = schedulerService;
            _schedulerListEntityService = schedulerListEntityService;
            _scheduleDefinitionService = scheduleDefinitionService;
            _accessGroupsService = accessGroupsService;
            _logger = logger;
        }

        /// <summary>
        /// Updates scheduler status by identifier
        /// </summary>
        /// <param name="id">The scheduler identifier</param>
        /// <param name="isActive">New scheduler status</param>
        /// <returns>Unless the status has been updated in the database successfully, it returns an error</returns>
        [PermissionAuthorize(PermissionEnum.Scheduler_Event)]
        [HttpPost]
        public async Task<IActionResult> UpdateSchedulerStatus(int id, bool isActive)
        {
            #region Save Audit Record

            // The modification is audited before the update is tried, so a record exists even when
            // the scheduler is missing or the user lacks permission.
            await AddAuditRecord(LoggableAction.Modification, id);

            #endregion

            EVVIVIO.Master.BusinessLogic.Abstractions.Models.Schedulers.SchedulerModelEdit scheduler;
            try
            {
                scheduler =
                    await _schedulerListEntityService.UpdateSchedulerStatusAsync(id, isActive);
            }
            catch (ItemNotFoundException)
            {
                return new NotFoundObjectResult("Scheduler not found");
            }
            catch (NotAuthorizedException)
            {
                // Rethrown with the current user's id in the message, leaving the response to the
                // controller's exception filter.
                throw new NotAuthorizedException($"A user {_currentUser.Id} has no permission to update the scheduler status");
            }

            // The job follows the IsActive value returned by the service, not the isActive
            // argument. Activating adds or updates the job; deactivating removes it by scheduler
            // id.
            if (scheduler.IsActive)
            {
                await _schedulerService.AddOrUpdateJobAsync(scheduler);
            }
            else
            {
                await _schedulerService.RemoveJobAsync(scheduler.Id);
            }

            var user = User.Identity.Name;
            var message = $"Scheduler id: {scheduler.Id}, \"IsActive\" status was changed to {scheduler.IsActive} by {user}";

            _logger.LogInformation(message);
            // For scheduler 7 switched off, the body is {"id": "7", "status": "inactive"}.
            var response = new Dictionary<string, string>
            {
                { "id", scheduler.Id.ToString() },
                { "status", scheduler.IsActive ? "active" : "inactive" }
            };

            return new OkObjectResult(response);
        }


        /// <summary>
        ///     Get a scheduler schedule information list
        /// </summary>
        /// <remarks>
        ///     Sample request using HttpGet:
        ///     <code>/api/Schedulers/GetSchedulerList?accessGroupName={AccessGroupName}</code>
        /// </remarks>
        /// <response code="200">Success</response>
        /// <response code="400">Fails if something went wrong during request to db or if schedule type not found</response>
        [PermissionAuthorize(PermissionEnum.List_of_schedules_View)]
        [HttpGet]
        public async Task<IActionResult> GetSchedulerList(string accessGroupName = null)
        {
            #region Save Audit Record

            // Only this GET variant writes an audit record; the POST variant calls the helper
            // directly.
            await AddAuditRecord(LoggableAction.Read);

            #endregion

            return await GetSchedulerListInternalAsync(accessGroupName);
        }

        /// <summary>
        ///     Get a scheduler schedule information list
        /// </summary>
        /// <remarks>
        ///     Sample request using HttpPost:
        ///     <code>/api/Schedulers/GetSchedulerListExt</code>
        ///     <code>{AccessGroupName}</code>
        ///     <br />
        /// </remarks>
        /// <response code="200">Success</response>
        /// <response code="400">Fails if something went wrong during request to db or if schedule type not found</response>
        [PermissionAuthorize(PermissionEnum.List_of_schedules_View)]
        [HttpPost]
        public async Task<IActionResult> GetSchedulerListExt([FromBody] SchedulerGetListByGroupApiData inputData)
        {
           return await GetSchedulerListInternalAsync(inputData.AccessGroupName);
        }

        [PermissionAuthorize(PermissionEnum.List_of_schedules_View)]
        [HttpGet]
        public async Task<IActionResult> GetSchedulerActivityStatus(int id)
        {
            // A missing scheduler returns 404 before any permission check or audit record.
            var targetScheduler = await _schedulerListEntityService.GetByIdAsync(id);
            if (targetScheduler == null)
                return NotFound();
            try
            {
                // The definition is loaded only for its side effect: the service throws
                // NotAuthorizedException when the user may not read it. The returned value is
                // discarded.
                await this._scheduleDefinitionService.GetByIdAsync(targetScheduler.ScheduleDefinitionId);
            }
            catch(NotAuthorizedException)
            {
                throw new NotAuthorizedException($"A user {_currentUser.Id} has no permission to read the scheduler status");
            }
            #region Save Audit Record
            await AddAuditRecord(LoggableAction.Read, id);
            #endregion
            // The body is a bare JSON boolean, true or false.
            return new OkObjectResult(targetScheduler.IsActive);
        }

        private async Task<IActionResult> GetSchedulerListInternalAsync(string accessGroupName)
        {
            try
            {
                // With no access group name the filter stays empty, and every scheduler the
                // service returns is listed.
                var filter = new SchedulerListFilter();
                if (!string.IsNullOrEmpty(accessGroupName))
                {
                    var accessGroups = await _accessGroupsService.ListAsync();
                    // The access group is matched by its Value against the given name, and its Key
                    // is passed on as text in the fast filter.
                    var accessGroupId = accessGroups.FirstOrDefault(x => x.Value == accessGroupName).Key.ToString();
                    if (accessGroupId != null)
                        filter.FastFilters.Add(new FastFilterItem { ElementType = FilterElements.AccessGroup, Value = accessGroupId });
                }
                // Passing int.MaxValue as the take count asks for every matching scheduler in a
                // single page.
                var allScheduler = await _schedulerListEntityService.ListAsync(filter, take: int.MaxValue);
                // Missing work, workflow or access group links become null ids and empty-string
                // names. ScheduleDefinition is read without a null check, so each scheduler is
                // expected to have one.
                var result =
                   allScheduler.Items.Select(s =>
                       new
                       {
                           s.Id,
                           WorkDefinitionId = s.WorkDefinition?.Id,
                           WorkflowDefinitionId = s.WorkflowDefinition?.Id,
                           WorkDefinitionName = s.WorkDefinition?.Name ?? string.Empty,
                           WorkflowDefinitionName = s.WorkflowDefinition?.Name ?? string.Empty,
                           s.JobId,
                           s.IsActive,
                           AccessGroupName = s.AccessGroup?.Name ?? string.Empty,
                           ScheduleType = s.ScheduleDefinition.ScheduleMode,
                           ScheduleTypeName = s.ScheduleDefinition.Name
                       }
                   );

                // The Select is lazy, so the projection runs while the JsonResult is being
                // written. IgnoreCycles makes System.Text.Json write null in place of a reference
                // loop instead of throwing.
                return new JsonResult(result, new JsonSerializerOptions { ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles});
            }
            catch (NotAuthorizedException)
            {
                // Here a permission failure becomes a plain 403 instead of being rethrown.
                return StatusCode(403);
            }
        }
    }
}
