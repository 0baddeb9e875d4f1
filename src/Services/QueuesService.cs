/*
 * Runs a database-backed work queue: items are pushed with a priority, optional postpone and
 * deadline dates, and an SLA, then claimed by workers, which moves them from New to Processing,
 * and finally confirmed as processed, failed or requeued for retry, canceled, postponed back to
 * New, or timed out by a periodic sweep. Calls that take a queue name or item id, except the
 * comment, postpone and API-data lookups, check the caller's group authorization against the
 * queue's Groups. On refusal they set 403 on the HTTP response only when a "target" claim exists
 * and is not "hub", then return an empty pair, null or nothing instead of throwing. All methods
 * share one database context taken in the constructor, so entities loaded by one call stay tracked
 * for later saves. Push, confirm and cancel broadcast the changed item id over SignalR after
 * saving.
 */
using Master.Data;
using Master.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Master.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.SignalR;
using System.Security.Claims;
using Master.SerializationTypes;
using Master.Models.Enums;

namespace Master.Services;

/// <summary>
/// Claiming is optimistic: the claim loop saves first and treats a concurrency exception as a lost
/// race, then looks for another candidate.
/// </summary>
public class QueuesService
{
    /// <summary>
    /// Obtained once from DbContextInstance and shared by every method, so identity resolution
    /// returns the same tracked instance for the same row across calls.
    /// </summary>
    private RobotizationDbContextBase _db;
    private UsersService _usersService;
    private IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Used only by NotifyQueueItemChanged.
    /// </summary>
    private IHubContext<DataEventHub> _dataHubContext;

    public QueuesService(DbContextInstance dbInstance, UsersService usersService, IHttpContextAccessor httpContextAccessor, IHubContext<DataEventHub> dataHubContext)
    {
        _db = dbInstance.GetRobotizationDbContext();
        _usersService = usersService;
        _httpContextAccessor = httpContextAccessor;
        _dataHubContext = dataHubContext;
    }

    /// <summary>
    /// Returns (new item id, data), or the default pair (0, null) when authorization or the
    /// uniqueness check rejects the push; other validation failures throw. A queue created here
    /// skips both the authorization and the uniqueness checks, because those run only for an
    /// existing queue.
    /// </summary>
    public async Task<KeyValuePair<int, string>> PushElementToQueue(string queueName, string data, int priority = 1, DateTime? postponeDate = null, DateTime? deadlineDate = null, string comment = null, string reference = null, bool? isReferenceUnique = null, string inputData = null, string table = null, bool? createNewQueue = false, int? slaTotal = null)
    {
        if (String.IsNullOrWhiteSpace(data))
        {
            throw new Exception("Data should not be empty");
        }

        // Valid priorities are 0, 1 and 2; claiming serves higher numbers first.
        if(priority < 0 || priority > 2)
        {
            throw new Exception("Priority should not be less than 0 and more than 2");
        }

        // ToUniversalTime treats a value of Kind Unspecified as local time, so callers passing
        // unspecified dates get them shifted by the server's offset.
        if(postponeDate != null)
        {
            postponeDate = ((DateTime)postponeDate).ToUniversalTime();
        }

        if (deadlineDate != null)
        {
            deadlineDate = ((DateTime)deadlineDate).ToUniversalTime();
        }

        var queue = await _db.Queues.AsNoTracking().FirstOrDefaultAsync(f => f.Name == queueName);

        if (queue == null)
        {
            // The comparison is on a nullable bool, so null is not equal to false and behaves like
            // true: createNewQueue = null still creates the queue.
            if (createNewQueue == false)
            {
                throw new Exception("There is no queue named \"" + queueName + "\" in the system");
            }

            // The new queue carries only its name, so its retry, SLA and timeout settings keep
            // their defaults. It is saved at once so its Id exists for the item.
            Queue newQueue = new Queue { Name = queueName };
            await _db.Queues.AddAsync(newQueue);
            await _db.SaveChangesAsync();
            queue = newQueue;
        }
        else
        {
            // Read once and reused by both rejection paths below.
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");

            bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queue.Groups);
            if (!isAuthorized)
            {
                if (targetClaim != null && targetClaim.Value != "hub")
                {
                    _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
                }

                return new KeyValuePair<int, string>();
            }

            // The queue-level strategy cannot be turned off by the caller; isReferenceUnique can
            // only add the check.
            bool checkForUniqueReference = queue.UseUniqueStrategy || (isReferenceUnique ?? false);
            // A null reference never takes part in uniqueness, so any number of items without a
            // reference can coexist.
            if(reference != null && checkForUniqueReference)
            {
                var checkedStatuses = new List<QueueItemStatus>
                {
                    QueueItemStatus.New,
                    QueueItemStatus.Processing
                };

                // UniqueStatuses is a comma-separated list of enum names, for example
                // "New,Processing,Processed", which replaces the default New and Processing. An
                // unknown name makes Enum.Parse throw and aborts the push.
                if (!string.IsNullOrEmpty(queue.UniqueStatuses))
                {
                    checkedStatuses = queue.UniqueStatuses.Split(",").Select(s => (QueueItemStatus)Enum.Parse(typeof(QueueItemStatus), s)).ToList();
                }

                // A duplicate reference answers 400 and creates no item.
                if (await _db.QueueItems.AnyAsync(a => a.QueueId == queue.Id && checkedStatuses.Contains(a.Status) && a.Reference == reference))
                {
                    if (targetClaim != null && targetClaim.Value != "hub")
                    {
                        _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status400BadRequest;
                    }

                    return new KeyValuePair<int, string>();
                }
            }
        }

        // A positive caller SLA wins, then a positive queue SLA, else none; for example slaTotal 0
        // with queue SlaTotal 600 gives 600.
        int? slaTotalValue = null;
        if (slaTotal != null && slaTotal > 0)
        {
            slaTotalValue = slaTotal;
        }
        else if (queue.SlaTotal != null && queue.SlaTotal > 0)
        {
            slaTotalValue = queue.SlaTotal;
        }

        QueueItem queueItem = new QueueItem
        {
            CreationTime = DateTime.UtcNow,
            QueueId = queue.Id,
            Status = QueueItemStatus.New,
            Data = data,
            Priority = priority,
            PostponeDate = postponeDate,
            DeadlineDate = deadlineDate,
            Comment = comment,
            Reference = reference,
            InputData = inputData,
            Table = table,
            SlaTotal = slaTotalValue
        };

        // With no explicit deadline, the queue's MaxProcessingTime (minutes) is used, then the
        // awaiting-time setting in hours. Setting "12" gives now + 12 h, "0" leaves no deadline,
        // and a missing, non-numeric or negative value gives now + 24 h.
        if(deadlineDate == null)
        {
            if(queue.MaxProcessingTime > 0)
            {
                queueItem.DeadlineDate = DateTime.UtcNow.AddMinutes(queue.MaxProcessingTime);
            }
            else
            {
                var setting = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.DefaultDataQueueItemAwaitingTime);
                if(setting != null && Int32.TryParse(setting.Value, out int hours) && hours >= 0)
                {
                    if (hours > 0)
                    {
                        queueItem.DeadlineDate = DateTime.UtcNow.AddHours(hours);
                    }
                }
                else
                {
                    queueItem.DeadlineDate = DateTime.UtcNow.AddHours(24);
                }
            }
        }

        // Saved before notifying so the database-assigned Id is what clients receive.
        await _db.QueueItems.AddAsync(queueItem);
        await _db.SaveChangesAsync();

        // Notify subscribed clients
        await NotifyQueueItemChanged(queueItem.Id);

        return new KeyValuePair<int, string>(queueItem.Id, queueItem.Data);
    }    

    /// <summary>
    /// Claims the next eligible item for the caller: it is marked Processing with a fresh
    /// ProcessStartTime and (id, data) is returned. Gives null when unauthorized or nothing is
    /// eligible, and throws for an unknown queue.
    /// </summary>
    public async Task<KeyValuePair<int, string>?> GetElementFromQueue(string queueName, string reference = null, int? priority = null, string comment = null, bool useReferenceStartsWith = false)
    {
        var queue = await _db.Queues.FirstOrDefaultAsync(f => f.Name == queueName);
        if (queue == null)
        {
            throw new Exception("Queue with the name '" + queueName + "' does not exist");
        }

        bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queue.Groups);
        if (!isAuthorized)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");
            if (targetClaim != null && targetClaim.Value != "hub")
            {
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            }

            return null;
        }

        // GetQueueItemAsync has already saved LastRetryTime on the chosen item; the status change
        // below is a second save on the same tracked entity.
        var queueItem = await GetQueueItemAsync(
            queue, reference, priority, comment, 
            useReferenceStartsWith);
        if (queueItem != null)
        {
            queueItem.Status = QueueItemStatus.Processing;
            queueItem.ProcessStartTime = DateTime.UtcNow;
            _db.Update(queueItem);
            await _db.SaveChangesAsync();
            return new KeyValuePair<int, string>(queueItem.Id, queueItem.Data);
        }

        return null;
    }
    

    /// <summary>
    /// Marks the whole entity modified and saves synchronously. Exceptions reach the caller, which
    /// lets the claim loop catch concurrency conflicts.
    /// </summary>
    public void UpdateQueueItem(QueueItem item)
    {
        _db.Update(item);
        _db.SaveChanges();        
    }

    /// <summary>
    /// Returns the eligible New item with the highest priority, oldest first, after recording
    /// LastRetryTime on it, or null when none qualifies.
    /// </summary>
    public async Task<QueueItem> GetQueueItemAsync(Queue queue, string reference = null, int? priority = null, string comment = null, bool useReferenceStartsWith = false)
    {
        // Eligible means postponed strictly before now and deadline strictly after now; items
        // whose deadline has passed wait for CheckQueueItemsTimeOut to mark them TimedOut.
        var queueItemRequest = _db.QueueItems
                    .Where(w => w.QueueId == queue.Id && w.Status == QueueItemStatus.New &&
                    (w.PostponeDate == null || w.PostponeDate < DateTime.UtcNow) &&
                    (w.DeadlineDate == null || w.DeadlineDate > DateTime.UtcNow));

        if (!string.IsNullOrEmpty(reference))
        {
            // Prefix match: reference "INV-" matches "INV-001" and "INV-002".
            if (useReferenceStartsWith)
            {
                queueItemRequest = queueItemRequest.Where(w => w.Reference.StartsWith(reference));
            }
            else
            {
                queueItemRequest = queueItemRequest.Where(w => w.Reference == reference);
            }
        }

        if (priority != null)
        {
            queueItemRequest = queueItemRequest.Where(w => w.Priority == priority);
        }

        if (!string.IsNullOrEmpty(comment))
        {
            queueItemRequest = queueItemRequest.Where(w => w.Comment == comment);
        }

        // Each pass re-runs the query. After a concurrency exception the stale entity is detached;
        // otherwise identity resolution would hand back the same tracked instance with its old
        // values.
        for (; ; )
        {
            // Priority 2 comes before 1 and 0; within one priority the earliest CreationTime wins,
            // which is why a retried item's rewritten CreationTime moves it within the line.
            var queueItem = await queueItemRequest.OrderByDescending(o => o.Priority).ThenBy(t => t.CreationTime).FirstOrDefaultAsync();
            if (queueItem == null)
            {
                return null;
            }
            // Saving this change is the point where a competing update of the same row surfaces as
            // DbUpdateConcurrencyException.
            queueItem.LastRetryTime = DateTime.UtcNow;
            try
            {
                UpdateQueueItem(queueItem);
                return queueItem;
            }
            catch (DbUpdateConcurrencyException)
            {
                _db.Entry(queueItem).State = EntityState.Detached;
            }
        }
    }

    /// <summary>
    /// Counts with the same eligibility rules as GetQueueItemAsync, but the reference is matched
    /// only exactly, and no authorization check is made.
    /// </summary>
    public async Task<int> GetQueueItemsCountAsync(Queue queue, string reference = null, int? priority = null, string comment = null)
    {
        var queueItemRequest = _db.QueueItems
                    .Where(w => w.QueueId == queue.Id && w.Status == QueueItemStatus.New &&
                    (w.PostponeDate == null || w.PostponeDate < DateTime.UtcNow) &&
                    (w.DeadlineDate == null || w.DeadlineDate > DateTime.UtcNow));

        if (!string.IsNullOrEmpty(reference))
        {
            queueItemRequest = queueItemRequest.Where(w => w.Reference == reference);
        }

        if (priority != null)
        {
            queueItemRequest = queueItemRequest.Where(w => w.Priority == priority);
        }

        if (!string.IsNullOrEmpty(comment))
        {
            queueItemRequest = queueItemRequest.Where(w => w.Comment == comment);
        }

        var count = await queueItemRequest.CountAsync();
        return count;
    }    

    /// <summary>
    /// Completes a claimed item. Success gives Processed plus an SLA check. A failure is requeued
    /// when the queue allows retries and the error is not Business; otherwise it ends as Failed. In
    /// every case process time is accumulated, output stored, and clients notified.
    /// </summary>
    public async Task ConfirmQueueItemProcessFinish(int id, bool isSuccess, string errorComment = null, Master.Models.Enums.QueueItemErrorType? errorType = null, string errorDetails = null, string outputData = null)
    {
        var queueItem = await _db.QueueItems.Include(i => i.Queue).FirstOrDefaultAsync(f => f.Id == id);

        if (queueItem == null)
        {
            throw new Exception($"Queue item with id '{id}' is not found");
        }

        bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queueItem.Queue.Groups);
        if (!isAuthorized)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");
            if (targetClaim != null && targetClaim.Value != "hub")
            {
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            }

            return;
        }



        // Checked after authorization, so an unauthorized caller gets the silent 403 even for an
        // item in the wrong state.
        if (queueItem.Status != QueueItemStatus.Processing)
        {
            throw new Exception("Queue item is not in the processing status");
        }

        if (!isSuccess)
        {
            queueItem.ErrorComment = errorComment;
            queueItem.ErrorType = errorType;
            queueItem.ErrorDetails = errorDetails;

            // A null errorType counts as non-business and can be retried; only Business errors
            // skip retries outright.
            if (queueItem.Queue.UseRetries && queueItem.Queue.MaxRetries > 0 && errorType != Models.Enums.QueueItemErrorType.Business)
            {
                // Set on every retry-eligible failure, including the one that exhausts the
                // retries.
                queueItem.LastRetryTime = DateTime.UtcNow;

                // CurrentRetryNumber null means never retried. With MaxRetries 2: first failure
                // null→1 and New, second 1→2 and New, third finds 2 >= 2 and ends Failed, so the
                // item runs up to three times.
                if (!(queueItem.CurrentRetryNumber != null && queueItem.CurrentRetryNumber >= queueItem.Queue.MaxRetries))
                {
                    queueItem.Status = QueueItemStatus.New;

                    if (queueItem.CurrentRetryNumber == null)
                    {
                        queueItem.CurrentRetryNumber = 1;
                    }
                    else
                    {
                        queueItem.CurrentRetryNumber += 1;
                    }

                    // The query reads the database, where this item is still Processing, so it is
                    // not counted. CreationTime becomes one second after the newest waiting item,
                    // putting it behind that queue's waiting items of equal priority.
                    // DurationTotal and creation-based timeouts then count from this rewritten
                    // time.
                    if (queueItem.Queue.PutRetriedElementsAtTheEnd)
                    {
                        var creationTimes = await _db.QueueItems
                            .Where(w => w.QueueId == queueItem.QueueId && w.Status == QueueItemStatus.New)
                            .Select(s => s.CreationTime)
                            .ToArrayAsync();

                        if (creationTimes.Length > 0)
                        {
                            DateTime latestRetriedElementCreationTime = creationTimes.Max();
                            queueItem.CreationTime = latestRetriedElementCreationTime.AddSeconds(1);
                        }
                    }

                    // RetryDelay is in seconds; the postpone date keeps the requeued item out of
                    // claims until it passes.
                    if (queueItem.Queue.RetryDelay > 0)
                    {
                        queueItem.PostponeDate = DateTime.UtcNow.AddSeconds(queueItem.Queue.RetryDelay);
                    }
                }
                else
                {
                    FillQueueItemFinalizationData(queueItem, QueueItemStatus.Failed);
                }
            }
            else
            {
                FillQueueItemFinalizationData(queueItem, QueueItemStatus.Failed);
            }            
        }
        else
        {
            FillQueueItemFinalizationData(queueItem, QueueItemStatus.Processed);

            // Checked only on success: DurationTotal (seconds since CreationTime) above SlaTotal
            // marks the SLA as failed.
            if (queueItem.SlaTotal != null && queueItem.SlaTotal > 0 && queueItem.DurationTotal > queueItem.SlaTotal)
            {
                queueItem.SlaTotalFailed = true;
            }
        }

        // ProcessStartTime is reset on each claim, so this adds the current attempt to earlier
        // ones: 30 s then 45 s gives 75 s. It is set for any item that reached Processing through
        // a claim.
        queueItem.DurationProcess = (queueItem.DurationProcess ?? 0) + DateTime.UtcNow.Subtract(queueItem.ProcessStartTime.Value).TotalSeconds;
        // Overwritten on every confirmation, including with null.
        queueItem.OutputData = outputData;

        _db.Update(queueItem);
        await _db.SaveChangesAsync();

        // Notify subscribed clients
        await NotifyQueueItemChanged(queueItem.Id);
    }

    /// <summary>
    /// Used for every terminal status. DurationTotal is whole lifetime in seconds from
    /// CreationTime, unlike DurationProcess.
    /// </summary>
    private void FillQueueItemFinalizationData(QueueItem queueItem, QueueItemStatus status)
    {
        queueItem.Status = status;
        queueItem.ProcessEndTime = DateTime.UtcNow;
        queueItem.DurationTotal = DateTime.UtcNow.Subtract(queueItem.CreationTime).TotalSeconds; 
    }

    /// <summary>
    /// Only New or Processing items can be canceled. The comment is always replaced, so the default
    /// empty string clears any existing one.
    /// </summary>
    public async Task CancelQueueItem(int id, string comment = "")
    {
        var queueItem = await _db.QueueItems.Include(i => i.Queue).FirstOrDefaultAsync(f => f.Id == id);

        if (queueItem == null)
        {
            throw new Exception($"Queue item with id '{id}' is not found");
        }

        bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queueItem.Queue.Groups);
        if (!isAuthorized)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");
            if (targetClaim != null && targetClaim.Value != "hub")
            {
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            }

            return;
        }

        if (queueItem.Status != QueueItemStatus.Processing && queueItem.Status != QueueItemStatus.New)
        {
            throw new Exception("Queue item is already finished");
        }

        FillQueueItemFinalizationData(queueItem, QueueItemStatus.Canceled);
        queueItem.Comment = comment;
        _db.Update(queueItem);
        await _db.SaveChangesAsync();

        // Notify subscribed clients
        await NotifyQueueItemChanged(queueItem.Id);
    }

    /// <summary>
    /// Returns null, not an exception, when the caller lacks group access; an unknown id throws.
    /// </summary>
    public async Task<QueueItemStatus?> GetQueueItemStatus(int id)
    {
        var queueItem = await _db.QueueItems.Include(i => i.Queue).FirstOrDefaultAsync(f => f.Id == id);
        if (queueItem == null)
        {
            throw new Exception($"Queue item with id '{id}' is not found");
        }

        bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queueItem.Queue.Groups);
        if (!isAuthorized)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");
            if (targetClaim != null && targetClaim.Value != "hub")
            {
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            }

            return null;
        }

        return queueItem.Status;
    }

    /// <summary>
    /// Filters one queue's items for the API and returns up to maxItems projected records, or null
    /// when unauthorized.
    /// </summary>
    public async Task<List<QueueItemApiData>> GetQueueItemsByFilters(string queueName, int maxItems, string statuses, DateTime? creationStartDate, DateTime? creationEndDate, int? priority, string reference, string comment, QueueItemErrorType? errorType, string errorComment, bool useReferenceStartsWith = false, int? skipItems = null)
    {
        var queue = await _db.Queues.FirstOrDefaultAsync(f => f.Name == queueName);
        if (queue == null)
        {
            throw new Exception("Queue with the name '" + queueName + "' does not exist");
        }

        // A zero or negative limit means 100.
        if (maxItems <= 0)
        {
            maxItems = 100;
        }

        bool isAuthorized = await _usersService.CheckCurrectUserGroupAuthorization(queue.Groups);
        if (!isAuthorized)
        {
            var targetClaim = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(f => f.Type == "target");
            if (targetClaim != null && targetClaim.Value != "hub")
            {
                _httpContextAccessor.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            }

            return null;
        }

        var queueItemRequest = _db.QueueItems.Where(w => w.QueueId == queue.Id);

        List<QueueItemStatus> searchedStatuses = new List<QueueItemStatus>();

        // Names are lowercased but not trimmed, so "new, failed" yields " failed", which matches
        // nothing. Unrecognized names are ignored, and if none is recognized no status filter is
        // applied at all.
        var statusesNames = (statuses?.Split(",").Select(s => s.ToLower()).ToArray()) ?? new string[] { };

        if (statusesNames.Contains("new"))
        {
            searchedStatuses.Add(QueueItemStatus.New);
        }
        if (statusesNames.Contains("processing"))
        {
            searchedStatuses.Add(QueueItemStatus.Processing);
        }
        if (statusesNames.Contains("processed"))
        {
            searchedStatuses.Add(QueueItemStatus.Processed);
        }
        if (statusesNames.Contains("failed"))
        {
            searchedStatuses.Add(QueueItemStatus.Failed);
        }
        if (statusesNames.Contains("canceled"))
        {
            searchedStatuses.Add(QueueItemStatus.Canceled);
        }
        if (statusesNames.Contains("timedout"))
        {
            searchedStatuses.Add(QueueItemStatus.TimedOut);
        }
        if (statusesNames.Contains("retried"))
        {
            searchedStatuses.Add(QueueItemStatus.Retried);
        }

        if (searchedStatuses.Count > 0)
        {
            queueItemRequest = queueItemRequest.Where(w => searchedStatuses.Contains(w.Status));
        }

        // DateTime.MinValue counts as not supplied. The start is inclusive, the end exclusive, and
        // both are compared as given with no conversion to UTC.
        if (creationStartDate != null && ((DateTime)creationStartDate) != DateTime.MinValue)
        {
            queueItemRequest = queueItemRequest.Where(w => w.CreationTime >= (DateTime)creationStartDate);
        }

        if (creationEndDate != null && ((DateTime)creationEndDate) != DateTime.MinValue)
        {
            queueItemRequest = queueItemRequest.Where(w => w.CreationTime < (DateTime)creationEndDate);
        }

        if (priority != null)
        {
            queueItemRequest = queueItemRequest.Where(w => w.Priority == priority);
        }

        if (!string.IsNullOrEmpty(reference))
        {
            if (useReferenceStartsWith)
            {
                queueItemRequest = queueItemRequest.Where(w => w.Reference.StartsWith(reference));
            }
            else
            {
                queueItemRequest = queueItemRequest.Where(w => w.Reference == reference);
            }
        }

        if (!string.IsNullOrEmpty(comment))
        {
            queueItemRequest = queueItemRequest.Where(w => w.Comment == comment);
        }

        if (errorType != null)
        {
            queueItemRequest = queueItemRequest.Where(w => (int?)w.ErrorType == (int?)errorType.Value);
        }

        if (!string.IsNullOrEmpty(errorComment))
        {
            queueItemRequest = queueItemRequest.Where(w => w.ErrorComment == errorComment);
        }

        // Skip is applied before Take, so skipItems 100 with maxItems 50 returns rows 101–150 of
        // the filtered query.
        if(skipItems != null && skipItems >= 0)
        {
            queueItemRequest = queueItemRequest.Skip((int)skipItems);
        }

        // MaxQueueRetries comes from the item's queue so clients can relate CurrentRetryNumber to
        // the limit.
        var queueItems = await queueItemRequest.Include(i => i.Queue).Take(maxItems).Select(s =>

                      new QueueItemApiData
                      {
                          Id = s.Id,
                          Status = s.Status,
                          CreationTime = s.CreationTime,
                          ProcessEndTime = s.ProcessEndTime,
                          Data = s.Data,
                          Priority = s.Priority,
                          PostponeDate = s.PostponeDate,
                          DeadlineDate = s.DeadlineDate,
                          Comment = s.Comment,
                          Reference = s.Reference,
                          ErrorType = s.ErrorType,
                          ErrorComment = s.ErrorComment,
                          ErrorDetails = s.ErrorDetails,
                          CurrentRetryNumber = s.CurrentRetryNumber,
                          LastRetryTime = s.LastRetryTime,

                          ProcessStartTime = s.ProcessStartTime,
                          InputData = s.InputData,
                          OutputData = s.OutputData,
                          Table = s.Table,
                          DurationProcess = s.DurationProcess,
                          DurationTotal = s.DurationTotal,
                          SlaTotal = s.SlaTotal,
                          SlaTotalFailed = s.SlaTotalFailed,
                          MaxQueueRetries = s.Queue.MaxRetries
                      }

            ).ToListAsync();

        return queueItems;
    }

    // Notify connected clients about the changes in (any) queue item
    public async Task NotifyQueueItemChanged(int queueItemId)
    {
        // Only the item id is broadcast; observers must fetch the details themselves, for example
        // through GetQueueItemApiDataAsync.
        if (_dataHubContext.Clients != null)
        {
            await _dataHubContext.Clients.Group(DataEventHub.Group_QueuesObservers)
                .SendAsync("QueuesUpdate", queueItemId);
        }
    }

    // Check queues for the items that exceeded their maximum time of execution
    public async Task CheckQueueItemsTimeOut()
    {
        // A single timestamp is used for every comparison in this sweep.
        DateTime now = DateTime.UtcNow;

        // New items whose deadline has strictly passed become TimedOut; claiming already skips
        // them.
        var newQueueItems = await _db.QueueItems.Where(w => w.Status == QueueItemStatus.New && w.DeadlineDate != null && w.DeadlineDate < now).ToArrayAsync();
        foreach (var queueItem in newQueueItems)
        {
            FillQueueItemFinalizationData(queueItem, QueueItemStatus.TimedOut);
            _db.Update(queueItem);
        }

        // Default lifetime is 1440 minutes (24 h) unless the setting below changes it.
        bool setByDefaultMaximumExecutionTimeOfQueueItemInMinutes = true;
        int valueByDefaultMaximumExecutionTimeOfQueueItemInMinutes = 24 * 60;

        // The default maximum lifetime of a queue item is taken from the queue item awaiting time setting (in hours);
        //      a value of zero disables the default limit
        var setting = await _db.Settings.FirstOrDefaultAsync(f => f.SettingType == SettingType.DefaultDataQueueItemAwaitingTime);
        // A missing, non-numeric or negative setting keeps 1440; "6" gives 360 minutes.
        if (setting != null && int.TryParse(setting.Value, out int hours) && hours >= 0)
        {
            if (hours == 0)
            {
                setByDefaultMaximumExecutionTimeOfQueueItemInMinutes = false;
            }
            else
            {
                valueByDefaultMaximumExecutionTimeOfQueueItemInMinutes = hours * 60;
            }
        }

        // Check all processing queue data if they are out of their maximum time period of the execution after which they are relegated to timeout status:
        //      if the queue has its own MaxExecutionTime parameter set, we check the QueueItem timeout against this parameter; otherwise the default lifetime counted from the creation time is used
        var processingQueueItemsToCheck = await _db.QueueItems.Include(i => i.Queue).Where(w => w.Status == QueueItemStatus.Processing && w.ProcessStartTime != null).ToArrayAsync();
        // Queues with no MaxExecutionTime are skipped entirely when the default lifetime is
        // disabled.
        foreach (var group in processingQueueItemsToCheck.GroupBy(g => g.Queue))
        {
            if (!setByDefaultMaximumExecutionTimeOfQueueItemInMinutes && group.Key.MaxExecutionTime == 0)
            {
                continue;
            }

            foreach (var queueItem in group)
            {
                DateTime elementTimeAvailability;
                // Without a queue limit the deadline is CreationTime + default. With one it is
                // ProcessStartTime + MaxExecutionTime, capped by the creation-based deadline.
                // Created 10:00, started 20:00, limit 60 min, default 24 h gives 21:00; started
                // next day 09:30 gives 10:00 rather than 10:30.
                if (group.Key.MaxExecutionTime == 0)
                {
                    elementTimeAvailability = queueItem.CreationTime.AddMinutes(valueByDefaultMaximumExecutionTimeOfQueueItemInMinutes);
                }
                else
                {
                    elementTimeAvailability = ((DateTime)queueItem.ProcessStartTime).AddMinutes(group.Key.MaxExecutionTime);

                    if (setByDefaultMaximumExecutionTimeOfQueueItemInMinutes)
                    {
                        // The earlier of the two limits is used
                        DateTime deadlineBasedOnCreationTime = queueItem.CreationTime.AddMinutes(valueByDefaultMaximumExecutionTimeOfQueueItemInMinutes);
                        if (deadlineBasedOnCreationTime < elementTimeAvailability)
                        {
                            elementTimeAvailability = deadlineBasedOnCreationTime;
                        }
                    }
                }

                if (elementTimeAvailability < now)
                {
                    FillQueueItemFinalizationData(queueItem, QueueItemStatus.TimedOut);
                    _db.Update(queueItem);
                }
            }
        }

        // One save commits both the New and the Processing timeouts together.
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// Requeues a copy of a TimedOut item through PushElementToQueue; the original stays TimedOut.
    /// The copy starts with no retry count or durations and must use an existing queue. Uniqueness
    /// follows only the queue's own strategy, and a null deadline gets the usual default.
    /// </summary>
    public async Task RetryTimedOutItem(int itemId, DateTime? postponeDate, DateTime? deadlineDate)
    {
        var queueItem = await _db.QueueItems.Include(i => i.Queue).FirstOrDefaultAsync(f => f.Status == QueueItemStatus.TimedOut && f.Id == itemId);
        if (queueItem == null)
        {
            throw new Exception($"Timed out queue item with id '{itemId}' is not found");
        }

        await PushElementToQueue(
            queueItem.Queue.Name, 
            queueItem.Data, 
            queueItem.Priority, 
            postponeDate, 
            deadlineDate, 
            queueItem.Comment, 
            queueItem.Reference, 
            null, 
            queueItem.InputData, 
            queueItem.Table, 
            false, 
            queueItem.SlaTotal);
    }

    /// <summary>
    /// FirstAsync throws when the id does not exist; no authorization check is made here.
    /// </summary>
    public async Task<QueueItemApiData> GetQueueItemApiDataAsync(int queueItemId)
    {
        var data = await _db.QueueItems.Include(i => i.Queue).FirstAsync(f => f.Id == queueItemId);

        return new QueueItemApiData
        {
            Id = data.Id,
            Status = data.Status,
            CreationTime = data.CreationTime,
            ProcessEndTime = data.ProcessEndTime,
            Data = data.Data,
            Priority = data.Priority,
            PostponeDate = data.PostponeDate,
            DeadlineDate = data.DeadlineDate,
            Comment = data.Comment,
            Reference = data.Reference,
            ErrorType = data.ErrorType,
            ErrorComment = data.ErrorComment,
            ErrorDetails = data.ErrorDetails,
            CurrentRetryNumber = data.CurrentRetryNumber,
            LastRetryTime = data.LastRetryTime,

            ProcessStartTime = data.ProcessStartTime,
            InputData = data.InputData,
            OutputData = data.OutputData,
            Table = data.Table,
            DurationProcess = data.DurationProcess,
            DurationTotal = data.DurationTotal,
            SlaTotal = data.SlaTotal,
            SlaTotalFailed = data.SlaTotalFailed,
            MaxQueueRetries = data.Queue.MaxRetries
        };
    }

    /// <summary>
    /// Changes only the comment, in any status, without authorization or notification.
    /// </summary>
    public async Task SetCommentForElement(int itemId, string comment)
    {
        var queueItem = await _db.QueueItems.FirstOrDefaultAsync(f => f.Id == itemId);
        if (queueItem == null)
        {
            throw new Exception($"Queue item with id '{itemId}' is not found");
        }

        queueItem.Comment = comment;
        _db.Update(queueItem);
        await _db.SaveChangesAsync();
    }    

    /// <summary>
    /// Hands a claimed item back to the queue as New until postponeDate, optionally changing its
    /// priority and keeping the processing time used so far.
    /// </summary>
    public async Task PostponeElement(int itemId, DateTime postponeDate, int? priority)
    {
        var queueItem = await _db.QueueItems.FirstOrDefaultAsync(f => f.Id == itemId);
        if (queueItem == null)
        {
            throw new Exception($"Queue item with id '{itemId}' is not found");
        }

        if (queueItem.Status != QueueItemStatus.Processing)
        {
            throw new Exception("Queue item is not in the processing status");
        }

        if (queueItem.DeadlineDate != null && queueItem.DeadlineDate < DateTime.UtcNow)
        {
            throw new Exception("Queue item has exceeded its deadline date");
        }

        // postponeDate is compared here before it is converted to UTC below.
        if (postponeDate > queueItem.DeadlineDate) // If DeadlineDate == null then the condition fails
        {
            throw new Exception("Specified postpone date must be lower than item's deadline date");
        }

        // An out-of-range priority is ignored rather than rejected.
        if(priority != null && priority >= 0 && priority <= 2)
        {            
            queueItem.Priority = (int)priority;
        }

        queueItem.Status = QueueItemStatus.New;
        queueItem.PostponeDate = postponeDate.ToUniversalTime();
        // Adds this attempt's time to DurationProcess, as in ConfirmQueueItemProcessFinish; the
        // next claim resets ProcessStartTime.
        queueItem.DurationProcess = (queueItem.DurationProcess ?? 0) + (DateTime.UtcNow - queueItem.ProcessStartTime.Value).TotalSeconds;

        _db.Update(queueItem);
        await _db.SaveChangesAsync();
    }    
}
