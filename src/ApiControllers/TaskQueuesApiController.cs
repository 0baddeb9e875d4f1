/*
 * Serves read-only HTTP GET endpoints over work queues. Each action needs a bearer token and its
 * own permission. Each action loads data through IWorkQueuesService and converts it to API models
 * with IMapper. The two item endpoints first check that the queue exists, then fetch only items in
 * Pending or Processing status, and turn NotAuthorizedException into a 403 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Master.ApiModels;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.FeatureManagement;

namespace Master.ApiControllers
{
    /// <summary>
    /// Because the route uses the action name, each endpoint is reached as api/TaskQueues/ followed
    /// by the method name, such as GetTaskInfo.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [Route("api/TaskQueues/[action]")]
    [ApiVersion("1.0")]
    [ApiController]
    [AuditDisplayName(Sections.TaskQueues)]
    public class TaskQueuesApiController : AbstractApiControllerBase
    {
        private readonly IWorkQueuesService _taskQueuesService;
        private readonly IMapper _mapper;

        /// <summary>
        /// The base class receives this section, which matches the section named in the
        /// AuditDisplayName attribute.
        /// </summary>
        protected override Sections Section => Sections.TaskQueues;

        public TaskQueuesApiController(
            IWorkQueuesService taskQueuesService,
            IMapper mapper,
            IAuditService auditService,
            IMasterUser user,
            IFeatureManager featureManager)
            : base(auditService, user, featureManager)
        {
            _taskQueuesService = taskQueuesService;
            _mapper = mapper;
        }

        [PermissionAuthorize(PermissionEnum.TaskQueuesRead)]
        [HttpGet]
        public async Task<ActionResult<IEnumerable<TaskQueueApiModel>>> GetTaskQueuesList()
        {
            // The audit record is written before any data is read, so a request is logged even if
            // the listing then throws.
            await AddAuditRecord(LoggableAction.Get);

            // A filter with default values is passed, and only the result's Items are returned to
            // the caller.
            var taskQueues = await _taskQueuesService.ListAsync(new WorkQueueListFilter());
            return Ok(taskQueues.Items.Select(x => _mapper.Map<TaskQueueApiModel>(x)));
        }

        [PermissionAuthorize(PermissionEnum.TaskQueueItemsRead)]
        [HttpGet]
        public async Task<ActionResult<IEnumerable<TaskQueueApiModel>>> GetUnfinishedTaskQueueItems(int taskQueueId)
        {
            try
            {
                await AddAuditRecord(LoggableAction.Get, changedObjectId: taskQueueId);

                // Looking up the queue first makes an unknown id return 404 rather than an empty
                // list.
                var taskQueue = await _taskQueuesService.GetAsync(taskQueueId);
                if (taskQueue is null)
                {
                    return NotFound();
                }

                // Unfinished means Pending or Processing, so items in any other status are left
                // out.
                var items = await _taskQueuesService.ListTaskQueueItemsByStatusesAsync(
                    taskQueueId,
                    new[] { TaskQueueItemStatus.Pending, TaskQueueItemStatus.Processing });

                // An existing array is reused as is, so the result is enumerated only once.
                var itemArray = items as TaskQueueItemModelApiProjection[]
                    ?? items.ToArray();
                if (itemArray.Length == 0)
                {
                    // The empty array converts implicitly to the action result, giving 200 with an
                    // empty JSON array.
                    return Array.Empty<TaskQueueApiModel>();
                }

                return Ok(itemArray.Select(_mapper.Map<TaskQueueItemApiModel>));
            }
            catch (NotAuthorizedException)
            {
                // Only NotAuthorizedException is caught; any other exception propagates out of the
                // action.
                return StatusCode(403);
            }
        }

        [PermissionAuthorize(PermissionEnum.TaskQueueItemsRead)]
        [HttpGet]
        public async Task<ActionResult<IEnumerable<TaskQueueItemTaskInfoApiModel>>> GetTaskInfo(int taskQueueId, int taskId)
        {
            try
            {
                var taskQueue = await _taskQueuesService.GetAsync(taskQueueId);
                if (taskQueue is null)
                {
                    return NotFound();
                }

                var items = await _taskQueuesService.ListTaskQueueItemsByStatusesAsync(
                    taskQueueId,
                    new[] { TaskQueueItemStatus.Pending, TaskQueueItemStatus.Processing });

                // Only the items of the requested task.
                var itemArray = items.Where(i => i.TaskId == taskId).ToArray();
                // For example, with taskId 7 and unfinished items for tasks 7, 7 and 9, two items
                // are mapped and returned.
                if (itemArray.Length == 0)
                {
                    return Array.Empty<TaskQueueItemTaskInfoApiModel>();
                }

                return Ok(itemArray.Select(_mapper.Map<TaskQueueItemTaskInfoApiModel>));
            }
            catch (NotAuthorizedException)
            {
                return StatusCode(403);
            }
        }
    }
}
