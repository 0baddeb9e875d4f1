/*
 * Exposes queue operations over HTTP to token-authenticated clients: adding items (plain,
 * body-based, extended and draft), fetching a matching item, confirming, cancelling, commenting,
 * postponing and retrying items, listing items by filters, and managing file attachments on items.
 * Most actions follow one path: validate input, write an audit record and a log line, look up the
 * queue or item through IDataQueuesService, check the caller's permission against that queue's
 * access group, call the service, and turn any exception into a status code through
 * GetExceptionHttpCode. Attachment work goes through IQueueItemAttachmentFileService instead. The
 * date rules shared by the push actions live in IsValidRquestForPushElementToQueue.
 */
using Asp.Versioning;
using AutoMapper;
using FluentValidation;
using Master.ApiModels;
using Master.ApiModels.QueuesApi;
using Master.Api.Extensions;
using Master.Attributes;
using Master.Common;
using Master.Models.ApiModels.Queues;
using Master.Services;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using QueueItemPushApiInputData = EVVIVIO.Master.Common.SerializationTypes.QueueItemPushApiInputData;
using QueueItemConfirmApiInputData = EVVIVIO.Master.Common.SerializationTypes.QueueItemConfirmApiInputData;
using QueueItemCommentApiInputData = EVVIVIO.Master.Common.SerializationTypes.QueueItemCommentApiInputData;

using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Exceptions.QueueExceptions;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;
using Microsoft.FeatureManagement;
using Microsoft.FeatureManagement.Mvc;
using EVVIVIO.Master.BusinessLogic.Specifications;
using System.Collections.Generic;

namespace Master.ApiControllers
{
    /// <summary>
    /// Every action needs a bearer token that satisfies the ApiTargetToken policy. The route
    /// template uses the action name, so each method is reached at api/Queues/&lt;MethodName&gt;.
    /// The two GetQueueItemsByFilters overloads share one URL and are told apart only by GET versus
    /// POST.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "ApiTargetToken")]
    [Route("api/Queues/[action]")]
    [ApiController]
    [AuditDisplayName(Sections.Queue)]
    public class QueuesApiController : AbstractApiControllerBase
    {
        /// <summary>
        /// Main dependency: queue lookups, most item lookups, the AccessGroupId used for per-queue
        /// permission checks, and all item state changes come from this service.
        /// </summary>
        private readonly IDataQueuesService _queuesService;
        private readonly ILogger<QueuesApiController> _logger;
        /// <summary>
        /// Maps draft push requests into the service model and attachment entities into list
        /// response items.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Used only by the attachment actions, to add, link, list, download and delete files on an
        /// item.
        /// </summary>
        private readonly IQueueItemAttachmentFileService _queueItemAttachmentFileService;
        /// <summary>
        /// Supplies the current time that push requests' deadline and postpone dates are compared
        /// against. Nothing else in this controller reads it.
        /// </summary>
        private readonly IDateTimeProvider _dateTimeProvider;
        /// <summary>
        /// FluentValidation validator that AttachExsistFileToQueueItem runs by hand. No other
        /// action uses it.
        /// </summary>
        private readonly IValidator<AttachExsistFileToQueueItemRequest> _validator;

        /// <summary>
        /// Overrides the base's Section with Queue, the same value given to the AuditDisplayName
        /// attribute on the class.
        /// </summary>
        protected override Sections Section => Sections.Queue;

        public QueuesApiController(
            IDataQueuesService queuesService,
            ILogger<QueuesApiController> logger,
            IMapper mapper,
            IAuditService auditService,
            IMasterUser user,
            IFeatureManager featureManager,
            IQueueItemAttachmentFileService queueItemAttachmentFileService,
            IDateTimeProvider dateTimeProvider,
            IAuthorizationService authorizationService,
            IValidator<AttachExsistFileToQueueItemRequest> validator)
            : base(auditService, user, featureManager, authorizationService)
        {
            _queuesService = queuesService;
            _logger = logger;
            _mapper = mapper;
            _queueItemAttachmentFileService = queueItemAttachmentFileService;
            _dateTimeProvider = dateTimeProvider;
            _validator = validator;
        }

        /// <summary>
        /// Creates a queue item from query-string values. The attribute names QueueAddingItem, and
        /// the body also checks the same permission against the target queue's access group.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [HttpPost]
        public async Task<IActionResult> PushElementToQueue(string queueName, string data, int? priority = 1, DateTime? postponeDate = null, DateTime? deadlineDate = null, string? comment = null, string reference = null, bool? isReferenceUnique = null, int? slaTotal = null)
        {
            // Validation runs before auditing and logging. A rejected request (empty name, or a
            // deadline or postpone date already in the past) gets a bare 400 and leaves no audit
            // record.
            if (!IsValidRquestForPushElementToQueue(queueName, deadlineDate, postponeDate))
                return StatusCode(StatusCodes.Status400BadRequest);

            // The null-forgiving operator assumes authentication set an identity. A null Name
            // concatenates as an empty string in the messages below.
            var userName = User.Identity!.Name;
            // The audit record is written before the queue lookup and permission check, so refused
            // and failing calls are still audited.
            await AddAuditRecord(LoggableAction.Create, null, "PushElementToQueue was called by user '" + userName + "'");
            _logger.LogInformation("PushElementToQueue was called by user '" + userName + "'");

            try
            {
                // If this lookup returns null, the access-group check is skipped and
                // PushElementToQueue decides what a missing queue means. An exception thrown by
                // the lookup goes to GetExceptionHttpCode like any other.
                var dataQueue = await _queuesService.GetQueueByNameAsync(queueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                // Priority defaults to 1 when omitted, but a value that binds as null becomes 0.
                // The two nulls fill the input-data and table slots that PushElementToQueueExt
                // supplies, and false means no queue is created here. isReferenceUnique is passed
                // through still nullable.
                var queueItem = await _queuesService.PushElementToQueue(queueName, new DataQueueItemModelNew(data, priority ?? 0, postponeDate, deadlineDate, comment, reference, isReferenceUnique, null, null, false, slaTotal));
                // Returns the push result as is. PushElementToQueueExt uses that result's Key as
                // the new item's id.
                return Ok(queueItem);
            }
            catch (Exception e)
            {
                // Every failure inside the try, including the lookup and permission calls, becomes
                // a response through GetExceptionHttpCode instead of propagating.
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Works like PushElementToQueue, but the payload comes from the request body as any JSON
        /// value, and the caller may ask for the queue to be created. Here isReferenceUnique
        /// defaults to false instead of null.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [HttpPost]
        public async Task<IActionResult> PushElementToQueueFromBodyData(string queueName, [FromBody] object data, int? priority = 1, DateTime? postponeDate = null, DateTime? deadlineDate = null, string? comment = null, string reference = null, bool? isReferenceUnique = false, bool? createNewQueue = false, int? slaTotal = null)
        {
            if (!IsValidRquestForPushElementToQueue(queueName, deadlineDate, postponeDate))
                return StatusCode(StatusCodes.Status400BadRequest);

            var userName = User.Identity!.Name;
            // The audit and log text says PushElementToQueueWithBodyData, not the method name, so
            // a search for the method name won't find these entries.
            await AddAuditRecord(LoggableAction.Create, null, "PushElementToQueueWithBodyData was called by user '" + userName + "'");
            _logger.LogInformation("PushElementToQueueWithBodyData was called by user '" + userName + "'");

            // Creating a queue needs the separate QueueCreation permission, checked on the current
            // user before any lookup, and the 403 body names the user id. The check runs after the
            // audit record, so refused attempts are still audited.
            if (createNewQueue == true && !await _currentUser.HasPermissionAsync(PermissionEnum.QueueCreation))
                return StatusCode(StatusCodes.Status403Forbidden, $"A user {_currentUser.Id} has no permission to create new data queue");

            try
            {
                // With createNewQueue the OrDefault lookup is used, since the queue may not exist
                // yet. A null result skips the access-group check, and the service receives
                // createNewQueue to act on.
                var dataQueue = createNewQueue == true
                    ? await _queuesService.GetQueueByNameOrDefaultAsync(queueName)
                    : await _queuesService.GetQueueByNameAsync(queueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                // The bound body object is turned into the stored text with ToString, so the
                // payload is that object's text form. Null flags collapse: priority becomes 0 and
                // isReferenceUnique becomes false.
                var queueItem = await _queuesService.PushElementToQueue(queueName, new DataQueueItemModelNew(data.ToString()!, priority ?? 0, postponeDate, deadlineDate, comment, reference, isReferenceUnique ?? false, null, null, createNewQueue, slaTotal));
                return Ok(queueItem);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// This push takes everything from a JSON body, including input data and a table that the
        /// query-string variants can't send. It answers with the stored item's full API data
        /// instead of the raw push result.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [HttpPost]
        public async Task<ActionResult<QueueItemApiData>> PushElementToQueueExt([FromBody] QueueItemPushApiInputData inputData)
        {
            if (!IsValidRquestForPushElementToQueue(inputData.QueueName, inputData.DeadlineDate, inputData.PostponeDate))
                return StatusCode(StatusCodes.Status400BadRequest);

            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Create, null, "PushElementToQueueExt was called by user '" + userName + "'");
            _logger.LogInformation("PushElementToQueueExt was called by user '" + userName + "'");

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(inputData.QueueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var queueItem = await _queuesService.PushElementToQueue(
                    inputData.QueueName,
                    new DataQueueItemModelNew(
                        inputData.Data,
                        inputData.Priority ?? 0,
                        inputData.PostponeDate,
                        inputData.DeadlineDate,
                        inputData.Comment,
                        inputData.Reference,
                        inputData.IsReferenceUnique,
                        inputData.InputData,
                        inputData.Table,
                        false,
                        inputData.SlaTotal));
                // A key of 0 is taken to mean no item was created. No data is fetched and null is
                // returned as the action result.
                if (queueItem.Key != 0)
                {
                    // Reads the item back by its new key, so the response reflects what was
                    // stored, not what was sent.
                    var queueApiData = await _queuesService.GetQueueItemApiDataAsync(queueItem.Key);
                    return queueApiData;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Asks the service for an item of the queue that matches the optional reference, priority
        /// and comment, and answers 404 when nothing comes back. Needs QueueProcessingItem.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpGet]
        public async Task<IActionResult> GetElementFromQueue(string queueName, string? reference = null, int? priority = null, string? comment = null)
        {
            var userName = User.Identity!.Name;
            // This audit call passes the queue name as an extra argument; the push actions pass
            // none.
            await AddAuditRecord(LoggableAction.Read, null, "GetElementFromQueue was called by user '" + userName + "'", queueName);
            _logger.LogInformation("GetElementFromQueue was called by user '" + userName + "'");

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(queueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var queueItem = await _queuesService.GetElementFromQueue(queueName,
                    new DataQueueItemParameters(reference, priority, comment));
                return queueItem == null ? NotFound() : Ok(queueItem);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Same lookup as GetElementFromQueue, with an extra flag for reference matching by prefix.
        /// It answers with the full QueueItemApiData instead of the raw result.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpGet]
        public async Task<IActionResult> GetElementFromQueueExt(string queueName, string? reference = null, int? priority = null, string? comment = null, bool? useReferenceStartsWith = false)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Read, null, "GetElementFromQueueExt was called by user '" + userName + "'", queueName);
            _logger.LogInformation("GetElementFromQueueExt was called by user '" + userName + "'");

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(queueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                // The result is a nullable value whose Key is the item id. There are two 404
                // cases: no matching item, and no API data for that id.
                var queueItem = await _queuesService.GetElementFromQueue(queueName,
                    new DataQueueItemParameters(reference, priority, comment, useReferenceStartsWith ?? false));

                if (queueItem == null)
                    return NotFound();

                var queueApiData = await _queuesService.GetQueueItemApiDataAsync(queueItem.Value.Key);
                return queueApiData == null ? NotFound() : Ok(queueApiData);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Body-based twin of GetElementFromQueueExt, with the same filter fields and responses. It
        /// writes no audit record and logs with the GetElementFromQueueExt text, so its log lines
        /// look the same as that action's.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<IActionResult> SearchQueueItem([FromBody] GetQueueItemApiInputData inputData)
        {
            var userName = User.Identity!.Name;
            _logger.LogInformation("GetElementFromQueueExt was called by user '" + userName + "'");

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(inputData.QueueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var queueItem = await _queuesService.GetElementFromQueue(inputData.QueueName,
                    new DataQueueItemParameters(inputData.Reference, inputData.Priority, inputData.Comment, inputData.UseReferenceStartsWith ?? false));

                if (queueItem == null)
                    return NotFound();

                var queueApiData = await _queuesService.GetQueueItemApiDataAsync(queueItem.Value.Key);
                return queueApiData == null ? NotFound() : Ok(queueApiData);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Records the outcome of processing an item. A failure must name its QueueItemErrorType:
        /// isSuccess=false without errorType gives 400 "ErrorType is required" before any audit.
        /// With isSuccess=true any errorType is accepted and passed on.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<IActionResult> ConfirmQueueItemProcessFinish(int id, bool isSuccess, string? errorComment = null, QueueItemErrorType? errorType = null)
        {
            if (!isSuccess && !errorType.HasValue)
            {
                _logger.LogWarning("Validation error: ErrorType is required.");
                return BadRequest("ErrorType is required");
            }

            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Modify, id, "ConfirmQueueItemProcessFinish was called by user '" + userName + "'");
            _logger.LogInformation("ConfirmQueueItemProcessFinish was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(id);
                // The item comes with its queue, so the access group is read from queueItem.Queue.
                // A null item skips the check, and the confirm call decides what a missing id
                // means.
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.ConfirmQueueItemProcessFinish(new DataQueueItemConfirmModel(id, isSuccess, errorComment, errorType));
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            // Reached only when the confirm call returns without throwing. The response is an
            // empty 200.
            return Ok();
        }

        /// <summary>
        /// Body-based confirm that also carries error details and output data. Unlike the
        /// query-string version, it doesn't reject a failure without an error type; it checks only
        /// an error type that is present.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<IActionResult> ConfirmQueueItemProcessFinishExt([FromBody] QueueItemConfirmApiInputData inputData)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Modify, inputData.Id, "ConfirmQueueItemProcessFinishExt was called by user '" + userName + "'");
            _logger.LogInformation("ConfirmQueueItemProcessFinishExt was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(inputData.Id);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                if (inputData.ErrorType.HasValue)
                {
                    // Enum.IsDefined rejects an integer that no QueueItemErrorType member carries.
                    // The check runs after the permission check, so a caller without access gets
                    // 403 even when the type is invalid.
                    if (!Enum.IsDefined(typeof(QueueItemErrorType), inputData.ErrorType.Value))
                        return BadRequest();
                }

                await _queuesService.ConfirmQueueItemProcessFinish(new DataQueueItemConfirmModel(inputData.Id, inputData.IsSuccess, inputData.ErrorComment, inputData.ErrorType, inputData.ErrorDetails, inputData.OutputData));
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }

            return Ok();
        }

        /// <summary>
        /// Cancels an item by id. The comment defaults to an empty string, not null, and the call
        /// is audited as a Cancel action.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<IActionResult> CancelQueueItem(int id, string comment = "")
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Cancel, id, "CancelQueueItem was called by user '" + userName + "'");
            _logger.LogInformation("CancelQueueItem was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(id);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.CancelQueueItem(id, comment);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            return Ok();
        }

        /// <summary>
        /// Body-based cancel with the same checks. It writes no audit record and logs with the
        /// CancelQueueItem text.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<IActionResult> CancelQueueItemExt([FromBody] QueueItemCancelApiInputData inputData)
        {
            var userName = User.Identity!.Name;
            _logger.LogInformation("CancelQueueItem was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(inputData.Id);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.CancelQueueItem(inputData.Id, inputData.Comment);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            return Ok();
        }

        /// <summary>
        /// Returns only an item's status and needs QueueRead. The item is loaded once for its
        /// access group, then the status is fetched in a separate service call; a null status gives
        /// 404.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueRead)]
        [HttpGet]
        public async Task<IActionResult> GetQueueItemStatus(int id)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Read, id, "GetQueueItemStatus was called by user '" + userName + "'");
            _logger.LogInformation("GetQueueItemStatus was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(id);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueRead))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var status = await _queuesService.GetQueueItemStatus(id);
                return status == null ? NotFound() : Ok(status);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Lists a queue's items by query-string filters. By default it returns up to 100 items
        /// with the status string "new". Statuses travel as one string, so how several statuses are
        /// written is up to the service. skipItems stays null unless given, and pages together with
        /// maxItems.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueRead)]
        [HttpGet]
        public async Task<IActionResult> GetQueueItemsByFilters(string queueName, int? maxItems = 100, string statuses = "new", DateTime? creationStartDate = null, DateTime? creationEndDate = null, int? priority = null, string? reference = null, string? comment = null, QueueItemErrorType? errorType = null, string? errorComment = null, bool? useReferenceStartsWith = false, int? skipItems = null)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Read, null, "GetQueueItemsByFilters was called by user '" + userName + "'");
            _logger.LogInformation("GetQueueItemsByFilters was called by user '" + userName + "'");

            try
            {
                var queue = await _queuesService.GetQueueByNameAsync(queueName);
                if (queue != null && !await CheckPermissionAsync(queue.AccessGroupId, PermissionEnum.QueueRead))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var queueItemsFilters = new QueueItemsModelFilters(queue!.Id, statuses, creationStartDate, creationEndDate, priority, reference, useReferenceStartsWith, comment, errorType, errorComment, maxItems.Value, skipItems);
                var apiDatas = await _queuesService.GetQueueItemsByFilters(queueItemsFilters);

                return Ok(apiDatas);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Body-based item listing. Unlike the GET overload, a missing queue gives 404 before any
        /// permission check, and an empty or null Statuses falls back to "new". MaxItems is passed
        /// exactly as sent; no 100 default is applied here.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueRead)]
        [HttpPost]
        public async Task<IActionResult> GetQueueItemsByFilters([FromBody] GetQueueItemsByFiltersApiInputData inputData)
        {
            var userName = User.Identity!.Name;
            _logger.LogInformation("GetQueueItemsByFilters was called by user '" + userName + "'");

            try
            {
                var queue = await _queuesService.GetQueueByNameAsync(inputData.QueueName);
                if (queue == null)
                    return NotFound();

                if (!await CheckPermissionAsync(queue.AccessGroupId, PermissionEnum.QueueRead))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var queueItemsFilters = new QueueItemsModelFilters(
                    queue.Id,
                    string.IsNullOrEmpty(inputData.Statuses) ? "new" : inputData.Statuses,
                    inputData.CreationStartDate,
                    inputData.CreationEndDate,
                    inputData.Priority,
                    inputData.Reference,
                    inputData.UseReferenceStartsWith ?? false,
                    inputData.Comment,
                    inputData.ErrorType,
                    inputData.ErrorComment,
                    inputData.MaxItems,
                    inputData.SkipItems
                );

                var apiDatas = await _queuesService.GetQueueItemsByFilters(queueItemsFilters);

                return Ok(apiDatas);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Asks the service to retry an item by id, optionally with new postpone and deadline
        /// dates. It needs QueueAddingItem, not QueueProcessingItem. The dates skip the past-date
        /// rule the push actions apply and go to the service as given.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [HttpPost]
        public async Task<IActionResult> RetryTimedOutItem(int id, DateTime? postponeDate = null, DateTime? deadlineDate = null)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Create, id, "RetryTimedOutItem was called by user '" + userName + "'");
            _logger.LogInformation("RetryTimedOutItem was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(id);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.RetryTimedOutItem(id, postponeDate, deadlineDate);
                return Ok();
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Sets an item's comment. Needs QueueProcessingItem and is audited as Modify.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult> SetCommentForElement(int itemId, string comment)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Modify, itemId, "SetCommentForElement was called by user '" + userName + "'");
            _logger.LogInformation("SetCommentForElement was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(itemId);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.SetCommentForElement(itemId, comment);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            return Ok();
        }

        /// <summary>
        /// Body-based comment setter. It writes no audit record and logs with the
        /// SetCommentForElement text.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult> SetCommentForElementExt([FromBody] QueueItemCommentApiInputData inputData)
        {
            var userName = User.Identity!.Name;
            _logger.LogInformation("SetCommentForElement was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(inputData.ItemId);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.SetCommentForElement(inputData.ItemId, inputData.Comment);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            return Ok();
        }

        /// <summary>
        /// Passes a new postpone date, and optionally a priority, for an item to the service.
        /// postponeDate is required (non-nullable) and, unlike in the push actions, isn't compared
        /// with the current time. The audit entry is recorded as a Create action.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult> PostponeElement(int itemId, DateTime postponeDate, int? priority = null)
        {
            var userName = User.Identity!.Name;
            await AddAuditRecord(LoggableAction.Create, itemId, "PostponeElement was called by user '" + userName + "'");
            _logger.LogInformation("PostponeElement was called by user '" + userName + "'");

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(itemId);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.PostponeElement(itemId, postponeDate, priority);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
            return Ok();
        }

        /// <summary>
        /// Adds a draft item, built by AutoMapper from the request. FeatureGate makes the action
        /// reachable only while the QueueForms feature is enabled. Unlike the other pushes, it logs
        /// before validating and writes its audit record only after the item exists, so the entry
        /// carries the new key; failed attempts leave no audit record.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [FeatureGate("QueueForms")]
        [HttpPost]
        public async Task<ActionResult<KeyValuePair<int, string>>> PushDraftElementToQueue([FromBody] PushDraftElementToQueueRequest request)
        {
            // User.Identity?.Name tolerates a missing identity here, where the other actions use
            // the null-forgiving form.
            _logger.LogInformation("PushDraftElementToQueue was called by user '" + User.Identity?.Name + "'");

            if (!IsValidRquestForPushElementToQueue(request.QueueName, request.DeadlineDate, request.PostponeDate))
                return StatusCode(StatusCodes.Status400BadRequest);

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(request.QueueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var model = _mapper.Map<PushDraftQueueItemModel>(request);
                var result = await _queuesService.PushDraftElementToQueue(model);

                // result is the KeyValuePair<int, string> that the return type declares, and its
                // Key is the new item's id used in the audit record.
                await AddAuditRecord(LoggableAction.Create, result.Key, "PushDraftElementToQueue was successfully added by user '" + User.Identity?.Name + "'");
                _logger.LogInformation("PushDraftElementToQueue was successfully added by user '" + User.Identity?.Name + "'");

                return Ok(result);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Same draft push, but it answers with the stored item's QueueItemApiData. As in
        /// PushElementToQueueExt, a key of 0 returns null without a lookup.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueAddingItem)]
        [FeatureGate("QueueForms")]
        [HttpPost]
        public async Task<ActionResult<QueueItemApiData>> PushDraftElementToQueueExt([FromBody] PushDraftElementToQueueRequest request)
        {
            _logger.LogInformation("PushDraftElementToQueue was called by user '" + User.Identity?.Name + "'");

            if (!IsValidRquestForPushElementToQueue(request.QueueName, request.DeadlineDate, request.PostponeDate))
                return StatusCode(StatusCodes.Status400BadRequest);

            try
            {
                var dataQueue = await _queuesService.GetQueueByNameAsync(request.QueueName);
                if (dataQueue != null && !await CheckPermissionAsync(dataQueue.AccessGroupId, PermissionEnum.QueueAddingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var model = _mapper.Map<PushDraftQueueItemModel>(request);
                var result = await _queuesService.PushDraftElementToQueue(model);

                await AddAuditRecord(LoggableAction.Create, result.Key, "PushDraftElementToQueue was successfully added by user '" + User.Identity?.Name + "'");
                _logger.LogInformation("PushDraftElementToQueue was successfully added by user '" + User.Identity?.Name + "'");

                if (result.Key != 0)
                {
                    var queueItemApiData = await _queuesService.GetQueueItemApiDataAsync(result.Key);
                    return queueItemApiData;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Passes the item id and the submitted data to ChangeElementStatusFromDraftToNewAsync. The
        /// request has no binding attribute, so [ApiController] binds it from the body, and invalid
        /// model state returns the collected error messages. A status error whose message names
        /// 'Draft' or 'Processing' is answered through GetExceptionHttpCode. No audit record is
        /// written.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult> ChangeElementStatusFromDraftToNew(ChangeElementStatusFromDraftToNewRequest request)
        {
            if (!ModelState.IsValid)
                return BadRequest(ModelState.GetErrorMessages());

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(request.QueueItemId);
                if (queueItem != null && !await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queuesService.ChangeElementStatusFromDraftToNewAsync(request.QueueItemId, request.Data);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }

            return Ok();
        }

        /// <summary>
        /// Uploads a file from a multipart form and attaches it to an item. Here a missing item is
        /// a 404 instead of a skipped permission check. If the item already holds a file with that
        /// name, the exception mapping answers 409.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult<AttachFileToQueueItemResponse>> AttachFileToQueueItem([FromForm] AttachFileToQueueItemRequest attachFileToQueueItemRequest)
        {
            if (!ModelState.IsValid)
                return BadRequest();

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(attachFileToQueueItemRequest.QueueItemId);
                if (queueItem == null)
                    return NotFound();

                if (!await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                // FileReceiver is disposed when the block ends, which is after the awaited service
                // call has consumed the stream. If no stream can be taken from the upload, the
                // request fails with 400 before anything is stored.
                using (var fileReceiver = new FileReceiver(attachFileToQueueItemRequest.File))
                {
                    if (!fileReceiver.TryGetStream())
                        return BadRequest("File not received");

                    var attachmentFileId = await _queueItemAttachmentFileService.AddFileToQueueItemAsync(attachFileToQueueItemRequest.QueueItemId, attachFileToQueueItemRequest.File.FileName, fileReceiver.Stream);

                    // Two audit records are written: a Modify under this controller's section and
                    // a Create tagged with the Queues section name. Both carry the item id and the
                    // file name.
                    await AddAuditRecord(
                        LoggableAction.Modify, attachFileToQueueItemRequest.QueueItemId,
                        $"File '{attachFileToQueueItemRequest.File.FileName}' was created "
                    );
                    await AddAuditRecord(
                        LoggableAction.Create,
                        Sections.Queues.ToString(),
                        attachFileToQueueItemRequest.QueueItemId,
                        $"File '{attachFileToQueueItemRequest.File.FileName}' was added to element with ID:{attachFileToQueueItemRequest.QueueItemId} of queue"
                    );

                    return Ok(new AttachFileToQueueItemResponse()
                    {
                        AttachmentFileId = attachmentFileId
                    });
                }
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Links an attachment file that is already stored, by its id, to an item. The
        /// FluentValidation result is checked by hand, and a failure returns 400 without details.
        /// Linking a file id the item already has comes back as 409.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueProcessingItem)]
        [HttpPost]
        public async Task<ActionResult<AttachExsistFileToQueueItemResponse>> AttachExsistFileToQueueItem([FromBody] AttachExsistFileToQueueItemRequest attachExsistFileToQueueItemRequest)
        {
            var validationResult = await _validator.ValidateAsync(attachExsistFileToQueueItemRequest);
            if (!validationResult.IsValid)
                return BadRequest();

            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(attachExsistFileToQueueItemRequest.QueueItemId);
                if (queueItem == null)
                    return NotFound();

                if (!await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueProcessingItem))
                    return StatusCode(StatusCodes.Status403Forbidden);

                // The service returns the attachment id for the response. Only the Create record
                // under the Queues section follows, not the pair written for uploads.
                var attachmentFileId = await _queueItemAttachmentFileService.AttachExsistFileToQueueItemAsync(attachExsistFileToQueueItemRequest.QueueItemId, attachExsistFileToQueueItemRequest.AttachmentFileId);

                await AddAuditRecord(
                    LoggableAction.Create,
                    Sections.Queues.ToString(),
                    attachExsistFileToQueueItemRequest.QueueItemId,
                    $"File with ID:'{attachExsistFileToQueueItemRequest.AttachmentFileId}' was added to element with ID:'{attachExsistFileToQueueItemRequest.QueueItemId}' of queue"
                );
                return Ok(new AttachExsistFileToQueueItemResponse()
                {
                    AttachmentFileId = attachmentFileId
                });
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Removes an attachment from an item, reading both ids from the body of a DELETE request.
        /// It needs QueueDelItemsFile on the attribute and against the queue's access group. The
        /// audit record is written only after the delete succeeds.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueDelItemsFile)]
        [HttpDelete]
        public async Task<ActionResult> DeleteAttachmnetFileFromQueueItem([FromBody] DeleteAttachmentFileRequest deleteAttachmentFileRequest)
        {
            try
            {
                var queueItem = await _queuesService.GetQueueItemAsync(deleteAttachmentFileRequest.QueueItemId);
                if (queueItem == null)
                    return NotFound();

                if (!await CheckPermissionAsync(queueItem.Queue.AccessGroupId, PermissionEnum.QueueDelItemsFile))
                    return StatusCode(StatusCodes.Status403Forbidden);

                await _queueItemAttachmentFileService.DeleteAttachmentFileFromQueueItemAsync(deleteAttachmentFileRequest.QueueItemId, deleteAttachmentFileRequest.AttachmentFileId);

                await AddAuditRecord(
                    LoggableAction.Delete,
                    Sections.Queues.ToString(),
                    deleteAttachmentFileRequest.QueueItemId,
                    $"File with ID:'{deleteAttachmentFileRequest.AttachmentFileId}' was deleted from element with ID: {deleteAttachmentFileRequest.QueueItemId} of queue"
                );
                return Ok();
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Lists an item's attachments. The attachment service returns the item with its queue and
        /// files, so one call gives both the access group and the list, which AutoMapper turns into
        /// response items. The read is audited only on success.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueRead)]
        [HttpGet]
        public async Task<ActionResult> GetAttachmentFiles([FromQuery] int queueItemId)
        {
            try
            {
                var dataQueueItem = await _queueItemAttachmentFileService.GetQueueItemAttachmentFilesAsync(queueItemId);
                if (dataQueueItem != null && !await CheckPermissionAsync(dataQueueItem.Queue.AccessGroupId, PermissionEnum.QueueRead))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var attachmentFilesResponseItems = _mapper.Map<List<DataQueueItemAttachmentFile>, List<GetAttachmentFileResponseItem>>(dataQueueItem.AttachmentFiles);

                await AddAuditRecord(LoggableAction.Read, queueItemId, "Get list of attachment files of element of queue");
                return Ok(attachmentFilesResponseItems);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Streams one attachment. Both ids are nullable in the request and are unwrapped with
        /// .Value inside the try. A missing id throws there and falls through to the default 400
        /// arm of the exception mapping.
        /// </summary>
        [PermissionAuthorize(PermissionEnum.QueueRead)]
        [HttpGet]
        public async Task<IActionResult> DownloadAttachmentFile([FromQuery] DownloadAttachmentFileRequest downloadAttachmentFileRequest)
        {
            try
            {
                var dataQueueItem = await _queuesService.GetQueueItemAsync(downloadAttachmentFileRequest.QueueItemId!.Value);
                if (dataQueueItem != null && !await CheckPermissionAsync(dataQueueItem.Queue.AccessGroupId, PermissionEnum.QueueRead))
                    return StatusCode(StatusCodes.Status403Forbidden);

                var (attachmentFileEntity, fileStream) = await _queueItemAttachmentFileService.DownloadAttachmentFileAsync(downloadAttachmentFileRequest.QueueItemId.Value, downloadAttachmentFileRequest.AttachmentFileId!.Value);
                // The stored file type selects the settings that supply the response content type
                // and build the download file name from the entity.
                var fileSettings = FileTypeSettingsProvider.Get(attachmentFileEntity.FileType);
                var fileName = fileSettings.GetFileName(attachmentFileEntity);

                await AddAuditRecord(LoggableAction.AddingLog, downloadAttachmentFileRequest.QueueItemId, "Get list of attachment files of element of queue");
                // File with a stream returns a FileStreamResult, which disposes the stream after
                // writing the response. The audit call above runs before any bytes are sent.
                return File(fileStream, fileSettings.ContentType, fileName);
            }
            catch (Exception e)
            {
                return GetExceptionHttpCode(e);
            }
        }

        /// <summary>
        /// Shared input rule for the push actions: the queue name must be non-empty, and any given
        /// deadline or postpone date must not be earlier than _dateTimeProvider.Now. Both dates go
        /// through ToUniversalTime first, which treats Unspecified values as local time. The
        /// comparison is strict, so a date equal to Now passes; with Now at 12:00, a deadline of
        /// 11:59 fails and one of 12:00 passes.
        /// </summary>
        private bool IsValidRquestForPushElementToQueue(string queueName, DateTime? deadlineDate, DateTime? postponeDate)
        {
            if (string.IsNullOrEmpty(queueName))
            {
                // The structured {@Request} placeholder receives only the single failing value,
                // not the whole request.
                _logger.LogWarning("Validation error: Queue name is empty. Request: {@Request}", queueName);
                return false;
            }

            if(deadlineDate.HasValue)
            {
                if (deadlineDate.Value.ToUniversalTime() < _dateTimeProvider.Now)
                {
                    _logger.LogWarning("Validation error: Deadline date is invalid. Request: {@Request}", deadlineDate);
                    return false;
                }
            }

            if(postponeDate.HasValue)
            {
                if (postponeDate.Value.ToUniversalTime() < _dateTimeProvider.Now)
                {
                    _logger.LogWarning("Validation error: Postpone date is invalid. Request: {@Request}", postponeDate);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps an exception to an HTTP response. The switch arms are tried top to bottom and the
        /// first match wins: exact message texts first, then exception types, then a 400 that
        /// echoes the message.
        /// </summary>
        private ActionResult GetExceptionHttpCode(Exception exception)
        {
            // A message arm matches only identical text, including quotes and punctuation. A
            // duplicate file name or id gives 409, and the 'Draft' or 'Processing' message is
            // answered with the shorter text "QueueItem must have a status 'Draft'".
            // UnauthorizedAccessException gives 401 and NotAuthorizedException a bare 403. Type
            // arms also match derived types, so a new arm must go above any base type it derives
            // from.
            return exception switch
            {
                _ when exception.Message == "QueueItem already contains a file with that name" => Conflict(exception.Message),
                _ when exception.Message == "QueueItem already contains a file with that Id" => Conflict(exception.Message),
                _ when exception.Message == "QueueItem must have a status 'Draft' or 'Processing'" => BadRequest("QueueItem must have a status 'Draft'"),
                _ when exception.Message == "The value for \"priority\" should be in the range 0-2." => BadRequest(exception.Message),
                UnauthorizedAccessException => Unauthorized(exception.Message),
                NotAuthorizedException => StatusCode(StatusCodes.Status403Forbidden),
                _ when exception.Message == "You don't have permission to access this queue" => StatusCode(StatusCodes.Status403Forbidden, exception.Message),
                ItemNotFoundException => NotFound(exception.Message),
                QueueItemCreationException => BadRequest(exception.Message),
                QueueItemStatusException ise => BadRequest(ise.Message),
                BusinessLogicException => BadRequest(exception.Message),
                QueueItemCreationAccessException => StatusCode(StatusCodes.Status403Forbidden, exception.Message),
                _ => BadRequest(exception.Message)
            };
        }
    }
}
