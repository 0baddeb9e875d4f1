/*
 * Runs the lifecycle of robot tasks on top of one shared database context: it reads tasks and
 * their latest history rows, starts a task on a free agent or puts it in a task queue, sends start
 * and stop signals to agents over SignalR, and records how runs finish. A direct start goes
 * HandleTaskStartAsync → StartAsync → SendStartToAgentAsync. A queued start goes AddToTaskQueue,
 * then RunTaskQueueItems picks the item and calls StartAsync. A finished run goes through
 * WriteRobotFinishedAsync, which can clone a failed queue item through RepeatIfNeeded. The
 * scheduled methods expire queue items, release licenses, reconcile agent connections and clean up
 * after a restart. Entities staged in the shared context by one method are written by whichever
 * SaveChanges call runs next.
 */
using Hangfire;
using Master.Data;
using Master.Extensions;
using Master.Hubs;
using Master.License;
using Master.Models;
using Master.Models.Enums;
using Master.Processes;
using Master.SerializationTypes;
using Master.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;
using XmlNode = System.Xml.XmlNode;
using Task = System.Threading.Tasks.Task;

namespace Master.Services
{
    /// <summary>
    /// Holds no per-call state of its own: every read and write goes through one database context,
    /// and two hub contexts push messages to agents and to UI observer groups.
    /// </summary>
    public class TasksService
    {
        /// <summary>
        /// Taken once from DbContextInstance in the constructor and used by every method, so
        /// tracked entities, and additions that have not been saved yet, carry over between calls
        /// on the same instance.
        /// </summary>
        private readonly RobotizationDbContextBase _db;
        /// <summary>
        /// Addresses agents by their user name for "RunRobot" and "StopRobot", and is probed in
        /// CheckAgentConnectivity.
        /// </summary>
        private readonly IHubContext<AgentHub> _agentHubContext;
        /// <summary>
        /// Sends "TaskHistoryUpdate" and "TaskQueuesUpdate" to observer groups so that clients can
        /// refresh.
        /// </summary>
        private readonly IHubContext<DataEventHub> _databaseHubContext;
        /// <summary>
        /// Decrypts secure parameter values and agent passwords with the key and salt read from the
        /// CredentialInfos table.
        /// </summary>
        private readonly CredentialManager _credentialManager;
        private readonly ILogger<TasksService> _logger;
        private readonly AuditService _auditService;
        /// <summary>
        /// The competitive manager gives the set of valid robot licenses; the master manager
        /// validates the master license file before any start.
        /// </summary>
        private readonly CompetitiveLicenseManager _competitiveLicenseManager;
        private readonly MasterLicenseManager _masterLicenseManager;
        private readonly RobotLicenseUtilizationService _robotLicenseUtilizationService;
        private readonly AgentsService _agentsService;
        /// <summary>
        /// Read only for the cluster check in FreeResourcesOnMasterRestart.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used only for the "TaskAgents" label in GetInfo.
        /// </summary>
        private readonly IStringLocalizer<TasksService> _localizer;

        public TasksService(DbContextInstance dbContextInstance,
            IHubContext<AgentHub> agentHubContext,
            IHubContext<DataEventHub> databaseHubContext,
            CredentialManager credentialManager,
            ILogger<TasksService> logger,
            AuditService auditService,
            CompetitiveLicenseManager competitiveLicenseManager,
            MasterLicenseManager masterLicenseManager,
            RobotLicenseUtilizationService robotLicenseUtilizationService,
            AgentsService agentsService,
            IConfiguration configuration,
            IStringLocalizer<TasksService> localizer) 
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _agentHubContext = agentHubContext;
            _databaseHubContext = databaseHubContext;
            _credentialManager = credentialManager;
            _auditService = auditService;
            _competitiveLicenseManager = competitiveLicenseManager;
            _masterLicenseManager = masterLicenseManager;
            _logger = logger;
            _robotLicenseUtilizationService = robotLicenseUtilizationService;
            _configuration = configuration;
            _localizer = localizer;

            // Registers code-page encodings for the whole process, so that
            // Encoding.GetEncoding(866) in GetProjectParametersAsync can resolve on .NET Core,
            // which has no legacy code pages by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            _agentsService = agentsService;
        }

        /// <summary>
        /// Get database entity by its ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="includes">Entity children that should be included to result, such as class name like 'TaskAgents'</param>
        /// <returns></returns>
        public async Task<Models.Task> GetTaskByIdAsync(int id, string[] includes)
        {
            // Each include is an EF navigation path such as "TaskAgents.Agent". An empty array
            // loads no children, and a null array throws when the foreach begins. Soft-deleted
            // tasks count as not found.
            var queryResult = _db.Tasks.AsQueryable();
            
            foreach(var include in includes) {
                queryResult = queryResult.Include(include);
            }
            
            var task = await queryResult.FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted);

            if (task == null)
            {
                // Missing and soft-deleted tasks both end here. Callers such as
                // HandleTaskStartAsync and RunTaskQueueItems let this exception propagate.
                throw new Exception($"Task with ID={id} is not found!");
            }

            // If the context already tracks this task, EF hands back the tracked instance. Reload
            // refreshes its scalar columns from the database, but it does not refresh navigation
            // collections.
            await _db.Entry(task).ReloadAsync();

            return task;
        }

        /// <summary>
        /// Get available task entities
        /// </summary>
        /// <returns></returns>
        public async Task<Models.Task[]> GetAvailableTasks()
        {
            // Returns only task rows; navigation properties are not loaded.
            var task = await _db.Tasks.Where(w => !w.IsDeleted).ToArrayAsync();
            return task;
        }

        public async Task<IQueryable<TaskElementViewModel>> GetActualTaskList()
        {
            // Builds one view model per non-deleted task. Each task adds its own queries for
            // history, agent connectivity and queue counts, so the cost grows with the number of
            // tasks. The result is an in-memory list wrapped as IQueryable, so any further LINQ on
            // it runs in memory, not in SQL.
            var viewModels = new List<TaskElementViewModel>();
            // The group id → name map is loaded once and reused by GetGroupNames for every task.
            var groupsDictionary = await _db.Groups.ToDictionaryAsync(k => k.Id, v => v.Name);
            var tasks = await _db.Tasks.Where(x => !x.IsDeleted)
                .Include("Project")
                .Include("TaskAgents")
                .Include("TaskAgents.Agent")
                .Include("TaskQueue")
                .ToArrayAsync();

            // Only id, project id and version are projected, and they serve as an in-memory lookup
            // for the pinned version of each task.
            var projectVersionInfos = await _db.ProjectVersions
                .Select(t => new { t.Id, t.ProjectID, t.Version }).ToListAsync();
            
            foreach (var task in tasks)
            {
                var el = new TaskElementViewModel { Task = task };
                el.Description = task.Description ?? string.Empty;
                
                // It is needed to put models directly to get 
                // agent groups on client (groups of groups on client)
                var taskAgents = task.TaskAgents;
                // Depends on the "TaskAgents.Agent" include above; without it, Agent would be null
                // here.
                el.Agents = taskAgents.Select(s => s.Agent).ToList();
                el.AgentNames = el.Agents.Select(s => s.Name).ToList();
                el.AgentConnectionStatuses = new Dictionary<int, bool>();
                // The query above does not include TaskHistories. So unless the context has
                // already filled that collection, this runs a database query for the newest record
                // by StartTime.
                var history = await GetActualTaskHistoryRecordAsync(task);

                if (history != null)
                {
                    // The status time is EndTime when set and StartTime otherwise, as decided in
                    // GetTaskStatusData.
                    var statusData = GetTaskStatusData(history);
                    el.ActualTaskHistoryId = history.Id;
                    el.Status = statusData.Key;
                    el.StatusTime = statusData.Value;
                }


                foreach (var agent in el.Agents)
                {
                    // Runs one awaited connectivity check per agent name, keyed by agent id for
                    // the client.
                    el.AgentConnectionStatuses[agent.Id] = await _agentsService.IsAgentConnected(agent.Name);
                }
                

                el.GroupNames = task.GetGroupNames(groupsDictionary);
                // First throws if the pinned version id is not in the projected list.
                if (task.UsedProjectVersionId is not null) 
                    el.UsedProjectVersion = projectVersionInfos
                        .First(f => f.Id == task.UsedProjectVersionId).Version;


                if (task.TaskQueue != null)
                {
                    el.TaskQueueName = task.TaskQueue.Name;
                    // Counts only the open items of this task in its own queue. For example, items
                    // {New, New, Processing} give New=2 and Processing=1; finished items are
                    // ignored.
                    var tqItemsInfo = await _db.TaskQueueItems
                        .Where(w => (w.Status == TaskQueueItemStatus.New || w.Status == TaskQueueItemStatus.Processing) 
                                    && w.TaskQueueId == task.TaskQueueId
                                    && w.TaskId == task.Id)
                        .Select(s => new { s.Id, s.Status })
                        .ToArrayAsync();

                    el.ProcessingElementsInTaskQueueCount = tqItemsInfo
                        .Count(c => c.Status == TaskQueueItemStatus.Processing);
                    el.NewElementsInTaskQueueCount = tqItemsInfo
                        .Count(c => c.Status == TaskQueueItemStatus.New);
                }
                else
                {
                    // An empty queue name marks the task as not queued, and both counts keep their
                    // default values.
                    el.TaskQueueName = string.Empty;
                }

                viewModels.Add(el);
            }

            return viewModels.AsQueryable();
        }

        public async Task<int[]> GetAllExecutingTaskIds()
        {
            // A task with several InProgress history rows, for example on several agents, appears
            // once because of Distinct.
            var taskIds = await _db.TasksHistory.Where(w => w.Status == Status.InProgress).Select(s => s.TaskID).Distinct().ToArrayAsync();

            return taskIds;
        }

        public async Task<TaskStartStatus> HandleTaskStartAsync(int taskId, StartType startType,
            int? processId = null, string blockId = null,
            ParamsForSend sentParameters = null)
        {
            // These includes feed GetFreeAgent (agents), CreateSentParameters (TaskParams.Data)
            // and GetActiveProjectVersion (Project).
            var task = await GetTaskByIdAsync(taskId, new[]
            {
                "TaskAgents",
                "TaskAgents.Agent",
                "Project",
                "TaskParams",
                "TaskParams.Data"
            });

            // A task without a queue starts at once on a free agent or fails. A task with a queue
            // is only enqueued here, and RunTaskQueueItems starts it later.
            if (task.TaskQueueId == null)
            {
                // When no agent is returned, the result is AgentIsDisconnected and no history row
                // is written.
                var agent = _agentsService.GetFreeAgent(task);
                if (agent != null)
                {
                    // Blocks on the busy flag. The flag claims the agent for this start, and false
                    // means the agent could not be claimed, for example because it is taken by
                    // another task.
                    bool lockedAgent = _agentsService.ConnectedAgentTrySetBusy(agent, true).Result;
                    if (lockedAgent)
                    {
                        TaskStartStatus taskStartStatus;
                        // The agent stays busy only after a successful start: an exception
                        // releases the flag before it is rethrown, and any non-Success status
                        // releases it below.
                        try
                        {
                            taskStartStatus = await StartAsync(task, startType, agent, processId,
                                blockId, sentParameters);
                        }
                        catch
                        {
                            _agentsService.ConnectedAgentTrySetBusy(agent, false).Wait();
                            throw;
                        }
                        if (taskStartStatus != TaskStartStatus.Success)
                        {
                            _agentsService.ConnectedAgentTrySetBusy(agent, false).Wait();
                        }

                        return taskStartStatus;
                    }
                    else
                    {
                        // When the agent cannot be claimed, a history record carrying the reason
                        // is passed to UpdateTaskHistoryRecord as Canceled, so the refused start
                        // is reported to observers.
                        var abortedTaskHistoryRecord = new TaskHistory
                        {
                            TaskID = task.Id,
                            AgentID = agent.Id,
                            StartType = startType,
                            StartTime = DateTime.UtcNow
                        };

                        UpdateTaskHistoryRecord(Status.Canceled, abortedTaskHistoryRecord, null, "Agent is busy by another task.").Wait();
                        return TaskStartStatus.AgentIsBusy;
                    }
                }

                return TaskStartStatus.AgentIsDisconnected;
            }

            // Counts the task's New and Processing items in its queue. A maximum of zero or less
            // turns the limit off. With a maximum of 3, three open items refuse the start and two
            // let it be queued.
            var isTaskQueueLimitExceeded = _db.TaskQueueItems
                                               .Count(c => c.TaskQueueId == task.TaskQueueId
                                                    && (c.Status == TaskQueueItemStatus.New || c.Status == TaskQueueItemStatus.Processing)
                                                    && c.TaskId == task.Id)
                                                    >= task.TaskQueueMaxUnhandledElements
                                              && task.TaskQueueMaxUnhandledElements > 0;

            if (isTaskQueueLimitExceeded)
            {
                return TaskStartStatus.NotAddedToQueueByTaskQueueLimit;
            }

            // The item keeps the block id, parameters and process id, so RunTaskQueueItems can
            // start it the same way later.
            await AddToTaskQueue(task, blockId, sentParameters, processId);
            return TaskStartStatus.AddedToQueue;

        }

        public async Task<TaskStartStatus> StartAsync(
            Models.Task task,
            StartType startType, 
            Agent freeAgent,
            int? processId = null,
            string processBlockId = null,
            ParamsForSend sentParameters = null,
            int? taskQueueItemId = null)
        {
            // Reads the first MasterLicenses row. When no row exists, a null file is validated,
            // and the returned status decides the outcome.
            var masterLicense = await _db.MasterLicenses.FirstOrDefaultAsync();
            var licenseInfo = _masterLicenseManager.ValidateMasterLicense(masterLicense?.LicFile);
            // Queue starts skip this check, so a queued item can start while the task already has
            // an InProgress record. The in-progress check runs before the license check.
            if (startType != StartType.TaskQueue && await IsInProgressAsync(task))
            {
                return TaskStartStatus.TaskAlreadyInProgress;
            }

            if (licenseInfo.Status != QLicenseCore.LicenseStatus.Valid)
            {
                return TaskStartStatus.InvalidMasterLicense;
            }

            // The connected-agent row is reloaded so that the fields set below overwrite its
            // current database state rather than a cached copy.
            var connectedAgent = await _agentsService.GetConnectedAgentByName(freeAgent.Name);
            await _db.Entry(connectedAgent).ReloadAsync();

            var taskHistory = new TaskHistory
            {
                TaskID = task.Id,
                AgentID = freeAgent.Id,
                StartType = startType,
                Status = Status.InProgress,
                StartTime = DateTime.UtcNow
            };

            // Process origin is recorded only together with a process id; a block id without a
            // process id is dropped.
            if (processId != null)
            {
                taskHistory.ProcessId = processId;
                taskHistory.ProcessBlockId = processBlockId;
            }


            string parametersString;
            // Parameters come from the task's own definitions, or from the caller (processes and
            // queued items). Caller-supplied sets still get the agent's credentials and screen
            // size when it uses credentials, with a missing size becoming 0, and always get the
            // task's detailed-log flag.
            if (sentParameters is null)
            {
                parametersString = CreateSentParameters(task, freeAgent, connectedAgent);
            }
            else
            {
                if (freeAgent.WithCredential)
                {
                    sentParameters.AgentLogin = freeAgent.Login;
                    sentParameters.AgentPassword = GetDecryptedValue(freeAgent.Password);
                    sentParameters.ScreenWidth = freeAgent.ScreenWidth.GetValueOrDefault();
                    sentParameters.ScreenHeight = freeAgent.ScreenHeight.GetValueOrDefault();
                }
                sentParameters.IsDetailedLog = task.IsDetailedLog;
                parametersString = JsonConvert.SerializeObject(sentParameters);
            }

            // The history insert and the connected-agent update commit together. If either save
            // throws, the method returns AgentIsBusy and the transaction is disposed without a
            // commit, which rolls it back. The first failure also detaches the new history row, so
            // a later SaveChanges on the shared context does not try it again.
            await using var transaction = _db.Database.BeginTransaction();
            await _db.TasksHistory.AddAsync(taskHistory);

            try
            {
                await _db.SaveChangesAsync();
            }
            catch
            {
                _db.Entry(taskHistory).State = EntityState.Detached;
                return TaskStartStatus.AgentIsBusy;
            }

            // Refreshes the row just saved, including values set by the database, before its Id is
            // copied to the agent row.
            await _db.Entry(taskHistory).ReloadAsync();

            // These links on the connected agent let SendStopToAgentAsync find the agent by
            // TaskHistoryId and identify the queue item being processed.
            connectedAgent.RunningTaskId = task.Id;
            connectedAgent.TaskHistoryId = taskHistory.Id;
            connectedAgent.TaskQueueItemId = taskQueueItemId;
            _db.ConnectedAgents.Update(connectedAgent);

            try
            {
                await _db.SaveChangesAsync();
            }
            catch
            {
                return TaskStartStatus.AgentIsBusy;
            }
            // The commit comes before the send, so the agent only gets "RunRobot" once both rows
            // are committed.
            transaction.Commit();
            #region Send start message to agent

            // Send errors are logged inside and not rethrown, so Success can be returned even when
            // the message did not reach the agent.
            await SendStartToAgentAsync(task, parametersString, connectedAgent);

            #endregion

            await _auditService.AddAuditRecord("", LoggableAction.Start, "Tasks", task.Id.ToString(),
                           "Start signal was sent to agent", task.Name, "");

            await NotifyTaskHistoryChangeAsync(task);

            return TaskStartStatus.Success;
        }

        public async Task AddToTaskQueue(Models.Task task, string blockId = null, ParamsForSend sentParameters = null, int? processId = null, int? queueId = null)
        {
            // TaskQueueId.Value throws for a task without a queue; HandleTaskStartAsync calls this
            // only after checking for that. The queueId argument links the item to a process
            // queue, which RunTaskQueueItems checks before starting. The synchronous SaveChanges
            // also writes anything else pending in the context.
            var taskQueueItem = new TaskQueueItem()
            {
                TaskId = task.Id,
                TaskQueueId = task.TaskQueueId.Value,
                Status = TaskQueueItemStatus.New,
                EntryTime = DateTime.UtcNow,
                ProcessId = processId,
                ProcessBlockId = blockId,
                QueueId = queueId
            };

            if (sentParameters is not null)
            {
                // Stored as JSON and turned back into ParamsForSend by RunTaskQueueItems.
                taskQueueItem.ProcessSentParameters = JsonConvert.SerializeObject(sentParameters);
            }

            _db.TaskQueueItems.Add(taskQueueItem);
            _db.SaveChanges();

            await NotifyTaskQueueItemsChanged();
        }

        /// <summary>
        /// Stop task on agent 
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public async Task StopAsync(int taskId)
        {
            // Sends a stop to every InProgress run of the task, which can be on several agents.
            // Runs whose agent is still connected keep their status here. Task and Agent are
            // included because SendStopToAgentAsync reads their names.
            var taskHistories = await _db.TasksHistory
                .Where(w => w.TaskID == taskId && w.Status == Status.InProgress)
                .Include(i => i.Task)
                .Include(i => i.Agent)
                .ToArrayAsync();

            foreach (var th in taskHistories)
            {
                await SendStopToAgentAsync(th);
            }
        }

        internal async Task WriteRobotFinishedAsync(TaskHistory taskHistory, Status status, string message = null, string comment = null)
        {
            // The history record is closed first, then any process block waiting on it is
            // released, then the linked queue item is updated, and the audit entry comes last.
            await UpdateTaskHistoryRecord(status, taskHistory, message, comment);

            // Completes the waiter registered for this process block. TrySetResult does not throw
            // if that source has already completed.
            if (taskHistory.ProcessBlockId != null && BlocksHelper.TaskCompletionSources.ContainsKey(taskHistory.ProcessBlockId))
            {
                BlocksHelper.TaskCompletionSources[taskHistory.ProcessBlockId].TrySetResult(true);
            }

            // The link by TaskHistoryId is set in RunTaskQueueItems on a successful start. Succeed
            // and Canceled map one to one. Every other status, including Disconnected, becomes
            // Failed and may queue a clone.
            var relatedTaskQueueItem =
                await _db.TaskQueueItems.FirstOrDefaultAsync(f => f.TaskHistoryId == taskHistory.Id);
            if (relatedTaskQueueItem is not null)
            {
                if (status == Status.Succeed)
                {
                    relatedTaskQueueItem.Status = TaskQueueItemStatus.Succeed;
                }
                else if (status == Status.Canceled)
                {
                    relatedTaskQueueItem.Status = TaskQueueItemStatus.Canceled;
                }
                else
                {
                    relatedTaskQueueItem.Status = TaskQueueItemStatus.Failed;
                    await RepeatIfNeeded(relatedTaskQueueItem);
                }
                
                relatedTaskQueueItem.ProcessEndTime = DateTime.UtcNow;
                _db.Update(relatedTaskQueueItem);
                // This save also writes any clone added by RepeatIfNeeded.
                await _db.SaveChangesAsync();
            }

            #region Add to Audit Log
            // Audit errors are swallowed, so the completion, already saved above, is not reported
            // as failed.
            try
            {
                await _auditService.AddAuditRecord(
                                "", LoggableAction.Stop, "Tasks", taskHistory.Task.Id.ToString(),
                                $"Task was stopped due to robot's execution completion. Status: {status}",
                                taskHistory.Task.Name,
                                ""
                            );
            }
            catch
            {
                // ignored
            }
            #endregion
        }

        public async Task UpdateTaskHistoryRecord(Status status, TaskHistory taskHistory, string message = null, string comment = null)
        {
            // The reload discards unsaved in-memory changes to the record's columns before end
            // time, status, comment and result are overwritten. The message goes to DataResult and
            // the comment goes to Comment.
            await _db.Entry(taskHistory).ReloadAsync();

            taskHistory.EndTime = DateTime.UtcNow;
            taskHistory.Status = status;
            taskHistory.Comment = comment;
            taskHistory.DataResult = message;

            _db.Update(taskHistory);
            await _db.SaveChangesAsync();

            await NotifyTaskHistoryChangeAsync(taskHistory.Task);
        }


        public async Task<bool> IsInProgressAsync(Models.Task task)
        {
            // True only when the newest history record is InProgress; a task with no history is
            // NotActive.
            var status = await GetTaskStatusAsync(task);

            if (status == Status.InProgress)
            {
                return true;
            }

            return false;
        }

        public async Task<Status> GetTaskStatusAsync(Models.Task task)
        {
            // The reload picks up status changes written through other contexts since this record
            // was loaded.
            var actualRecord = await GetActualTaskHistoryRecordAsync(task);

            if (actualRecord is not null)
            {
                await _db.Entry(actualRecord).ReloadAsync();
            }


            if (actualRecord == null)
            {
                return Status.NotActive;
            }

            return actualRecord.Status;
        }

        private KeyValuePair<Status, DateTime?> GetTaskStatusData(TaskHistory actualRecord)
        {
            if (actualRecord == null)
            {
                return new KeyValuePair<Status, DateTime?>(Status.NotActive, null);
            }
            // An EndTime equal to DateTime.MinValue means not ended. A run started at 10:00 and
            // still open reports 10:00; once it ends at 10:05 it reports 10:05.
            var time = actualRecord.EndTime != DateTime.MinValue ? actualRecord.EndTime : actualRecord.StartTime;

            return new KeyValuePair<Status, DateTime?>(actualRecord.Status, time);
        }

        public async Task<TaskHistory> GetActualTaskHistoryRecordAsync(Models.Task task)
        {
            // A preloaded collection is answered without a query or reload, and its last matching
            // element is picked by collection order, not by StartTime. Only an empty or unloaded
            // collection falls through to the ordered database query below.
            if (task.TaskHistories?.Count > 0)
            {
                var result = task.TaskHistories.Last(x => x.TaskID == task.Id);
                return result;
            }
            var taskHistory = await _db.TasksHistory
                .Where(w => w.TaskID == task.Id)
                .OrderByDescending(x => x.StartTime)
                .FirstOrDefaultAsync();

            if (taskHistory is not null)
            {
                await _db.Entry(taskHistory).ReloadAsync();
            }

            return taskHistory;
        }

        public async Task<List<TaskHistory>> GetProcessingTasksByAgentAsync(int agentId)
        {
            // Returns every open run on the agent; CheckConnectedAgentScheduler closes them when
            // the agent is gone.
            var taskHistories = await _db.TasksHistory
                .Where(w => w.AgentID == agentId && w.Status == Status.InProgress)
                .ToListAsync();
            return taskHistories;
        }

        public async Task<TaskHistory> GetActualTaskHistoryRecordAsync(string agentName)
        {
            // The name must match an agent row; otherwise agent is null and reading agent.Id below
            // throws. The query takes any InProgress record of that agent, with no ordering.
            var agent =
                await _db.Agents.FirstOrDefaultAsync(x =>
                    x.Name == agentName);

            var taskHistory = await _db.TasksHistory.Include(i => i.Task)
                .FirstOrDefaultAsync(f => f.Status == Status.InProgress && f.AgentID == agent.Id);

            return taskHistory;
        }

        public async Task<int[]> GetTaskGroupsByIdAsync(int taskId)
        {
            var task = await _db.Tasks
                .Include(i => i.Project)
                .Include(i => i.TaskAgents).ThenInclude(t => t.Agent)
                .Include(i => i.TaskParams)
                .FirstOrDefaultAsync(f => f.Id == taskId);

            var groups = task.Groups;
            // Groups is stored as comma-separated ids: "3,7" gives [3, 7], null or empty gives an
            // empty array, and any part that is not a number makes int.Parse throw.
            int[] groupIds = (!string.IsNullOrEmpty(groups))
                ? groups.Split(",").Select(s => int.Parse(s)).ToArray()
                : new int[0];

            return groupIds;
        }

        /// <summary>
        /// Проверка валидности активных лицензий и остановка тасок с невалидными лицензиями
        /// </summary>
        public async Task StopTasksWithInvalidLicenses()
        {
            // With no master license row, nothing is stopped. An invalid master license stops
            // every executing task, and a valid one leads to the per-robot-license check.
            var masterLicense = await _db.MasterLicenses.FirstOrDefaultAsync();
            if (masterLicense is null)
            {
                return;
            }

            var licenseInfo = _masterLicenseManager.ValidateMasterLicense(masterLicense.LicFile);
            if (licenseInfo.Status != QLicenseCore.LicenseStatus.Valid)
            {
                await StopAllTasks();
                return;
            }

            await StopTasksWithInvalidRobotLicense();
        }

        private async Task StopTasksWithInvalidRobotLicense()
        {
            // Builds a query over all robot licenses and their utilizations; it is only run by the
            // ToArray below.
            var licenses = _db.RobotLicenses.Include(i => i.LicenseUtilizations);

            var validLicenses = await _competitiveLicenseManager.GetValidRobotLicensesAsync();
            var validLicensesIds = validLicenses.Select(s => s.Id).ToArray();

            // Collects tasks with open utilizations (no end time, task set) on licenses outside
            // the valid set. If invalid license 5 has open rows for task 8 twice and a closed row
            // for task 9, only task 8 is stopped, once.
            var invalidLicensesTaskIds = licenses
                .Where(w => !validLicensesIds.Contains(w.Id)).SelectMany(s => s.LicenseUtilizations).Where(w => w.UtilizeEndTime == null && w.TaskID != null).Select(s => s.TaskID.Value).Distinct().ToArray();

            if (invalidLicensesTaskIds.Length != 0)
            {
                foreach (var taskID in invalidLicensesTaskIds)
                {
                    await StopAsync(taskID);
                    await _auditService.AddAuditRecord(
                            "LicenseManager",
                            LoggableAction.Stop,
                            "LicenseManager",
                            taskID.ToString(),
                            "Task was stopped due to robot license expiration"
                        );
                }
            }
        }



        private async Task StopAllTasks()
        {
            // Stops each task with an InProgress record and writes an audit entry per task,
            // attributed to the license manager.
            var taskIDs = await GetAllExecutingTaskIds();
            foreach (var taskID in taskIDs)
            {
                await StopAsync(taskID);
                await _auditService.AddAuditRecord(
                        "LicenseManager",
                        LoggableAction.Stop,
                        "LicenseManager",
                        taskID.ToString(),
                        "Task was stopped due to master license expiration"
                    );
            }

        }

        #region Private methods

        private async Task SendStartToAgentAsync(Models.Task task, string sentParameters, ConnectedAgent connectedAgent)
        {
            // The pinned project version wins over the project's active one. Its zipped repository
            // bytes and entry point are sent, together with the serialized parameters, to the
            // SignalR user named like the connected agent.
            var activeProjectVersion = GetActiveProjectVersion(task);

            var repository = activeProjectVersion.ProjectRepository;


            try
            {
                await _agentHubContext.Clients.User(connectedAgent.Name)
                    .SendAsync("RunRobot", repository, activeProjectVersion.EntryPoint, sentParameters);
            }
            catch (Exception e)
            {
                // Errors are only logged; the caller cannot tell from this method that the send
                // failed.
                _logger.LogError(e, "Attempt to send start to agent has failed");
            }

        }

        private ProjectVersion GetActiveProjectVersion(Models.Task task)
        {
            // When no version is pinned, task.Project has to be loaded. Returns null if no version
            // row has that id.
            var targetProjectVersionId = task.UsedProjectVersionId != null ? task.UsedProjectVersionId.Value : task.Project.ActiveVersionId;
            var projectVersion = _db.ProjectVersions.FirstOrDefault(f => f.Id == targetProjectVersionId);

            return projectVersion;
        }

        private string CreateSentParameters(Models.Task task, Agent agent, ConnectedAgent connectedAgent)
        {
            string clientVersion = connectedAgent.ClientVersion;

            // The format depends on the agent client's major version. A missing or unparsable
            // version counts as 1, and only a parsed major of 0 gets the legacy format. For
            // example "0.9.3" is legacy, while "2.1" and "abc" are complex.
            int clientMajorVersion = 1;
            if (Version.TryParse(clientVersion, out var version))
            {
                clientMajorVersion = version.Major;
            }
            if(clientMajorVersion < 1)
            {
                // Legacy format: a flat name → value map. Parameters with a type other than "data"
                // send ParameterValue, and the rest send the linked Data value, decrypted for
                // SecureData and AuthCredential. Duplicate parameter names make ToDictionary
                // throw, and this format carries no agent credentials.
                var jsonDict = task.TaskParams.ToDictionary(item => item.Name, item => (!string.IsNullOrEmpty(item.Type) && item.Type != "data") ? item.ParameterValue : ((item.Data.Type == DataType.SecureData || item.Data.Type == DataType.AuthCredential) ? GetDecryptedValue(item.Data.Value) : item.Data.Value));
                var jsonParams = JsonConvert.SerializeObject(jsonDict);
                
                return jsonParams;
            }
            else
            {
                var complexParameters = new List<ComplexTaskParameters>();
                foreach(var c in task.TaskParams)
                {
                    var prm = new ComplexTaskParameters();
                    // Literal parameters are tagged "Text", and data parameters carry the name of
                    // their Data.Type.
                    if (!string.IsNullOrEmpty(c.Type) && c.Type != "data")
                    {
                        prm.Name = c.Name;
                        // The backslash doubling happens before JSON serialization, so after
                        // parsing the JSON the agent still sees two backslashes for each original
                        // one: C:\dir arrives as C:\\dir.
                        prm.Value = c.ParameterValue.Replace("\\", "\\\\");
                        prm.DataType = "Text";
                    }
                    else
                    {
                        prm.Name = c.Name;
                        prm.Value = ((c.Data.Type == DataType.SecureData || c.Data.Type == DataType.AuthCredential) ? GetDecryptedValue(c.Data.Value) : c.Data.Value).Replace("\\", "\\\\");
                        prm.DataType = c.Data.Type.ToString();
                    }

                    complexParameters.Add(prm);
                }
                // Wraps the list with the task id, the detailed-log flag and, when the agent uses
                // them, its credentials.
                var sentParameters = GetParamsForSend(task, agent, complexParameters);
                return JsonConvert.SerializeObject(sentParameters);
            }
        }

        private ParamsForSend GetParamsForSend(Models.Task task, Agent agent, List<ComplexTaskParameters> complexParameters)
        {
            var result = new ParamsForSend
            {
                TaskParameters = complexParameters,
                IsDetailedLog = task.IsDetailedLog,
                TaskId = task.Id
            };
            
            // Value requires both screen sizes to be set here, whereas the caller-supplied path in
            // StartAsync uses GetValueOrDefault.
            if (agent.WithCredential)
            {
                result.AgentLogin = agent.Login;
                result.AgentPassword = GetDecryptedValue(agent.Password);

                result.ScreenWidth = agent.ScreenWidth.Value;
                result.ScreenHeight = agent.ScreenHeight.Value;
            }

            return result;
        }

        public async Task<List<TaskParam>> GetCorrespondingTaskParameters(int taskId, FinishedScriptParameters scriptParameters)
        {
            // Returns the task's parameters, with Data loaded, whose names appear in the finished
            // script's list. Names the task does not define are simply missing from the result,
            // and the names list becomes an SQL IN filter.
            var paramNames = scriptParameters.ScriptParameters.Select(s => s.Name).ToArray();
            var result = await _db.TaskParams
                .Include(i => i.Task)
                .Include(i => i.Data)
                .Where(w => w.Task.Id == taskId && paramNames.Contains(w.Name)).ToListAsync();

            return result;
        }
        
        private async Task SendStopToAgentAsync(TaskHistory taskHistory)
        {
            // Finds the agent through the ConnectedAgents row whose TaskHistoryId was set by
            // StartAsync.
            string connectedAgentName = (await _db.ConnectedAgents.FirstOrDefaultAsync(f => f.TaskHistoryId == taskHistory.Id))?.Name;

            // With no connected row, the run is marked Canceled directly and audited. EndTime is
            // left unchanged, and no signal is sent.
            if(connectedAgentName is null)
            {
                taskHistory.Status = Status.Canceled;
                _db.Update(taskHistory);
                await _db.SaveChangesAsync();
                await _auditService.AddAuditRecord("", LoggableAction.Stop, "Tasks", taskHistory.Task.Id.ToString(),
                            "Task was stopped manually on disconnected agent " + taskHistory.Agent.Name, taskHistory.Task.Name, "");
                return;
            }

            // For a connected agent, only the signal is sent; the history status keeps its value
            // here.
            await _agentHubContext.Clients.User(connectedAgentName).SendAsync("StopRobot");
            await _auditService.AddAuditRecord("", LoggableAction.Stop, "Tasks", taskHistory.Task.Id.ToString(),
                       "Stop signal was sent to agent " + taskHistory.Agent.Name, taskHistory.Task.Name, "");
        }

        private async Task NotifyTaskHistoryChangeAsync(Models.Task task)
        {
            try
            {
                // Sends the task id to the history observer group. Any error is logged, so a
                // failed notification never fails the caller.
                if (_databaseHubContext.Clients != null)
                {
                    await _databaseHubContext.Clients
                        .Group(DataEventHub.Group_TaskHistoryObservers)
                        .SendAsync("TaskHistoryUpdate", task.Id);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Attempt to notify client has failed. Method NotifyTaskHistoryChangeAsync()");
            }
        }
        
        
        public string GetDecryptedValue(string encryptedData)
        {
            // Every decryption uses the key and salt of the first CredentialInfos row, so that row
            // has to exist.
            var credentialSettings = _db.CredentialInfos.FirstOrDefault();
            var result = _credentialManager.DecryptCredential(encryptedData, credentialSettings.SecretKey,
                credentialSettings.Salt);
            return result;
        }
        
        /// <summary>
        /// Get project parameters for version
        /// </summary>
        /// <param name="projectVersionId"></param>
        /// <returns></returns>
        public async Task<ProjectParameters> GetProjectParametersAsync(int projectVersionId)
        {
            // The version's repository is a zip held in memory. Entry names are decoded with code
            // page 866, and the entry-point entry is loaded as XML.
            var projectVersion = await _db.ProjectVersions.FindAsync(projectVersionId);
            ProjectParameters result = null;

            using (var tmpFile = new MemoryStream(projectVersion.ProjectRepository))
            {
                using (var zip = new ZipArchive(tmpFile, ZipArchiveMode.Read, leaveOpen: false, Encoding.GetEncoding(866)))
                {
                    var xmlFileEntry = zip.GetEntry(projectVersion.EntryPoint);
                    
                    using(var bpStream = xmlFileEntry.Open())
                    {
                        var xml = new XmlDocument();
                        xml.Load(bpStream);

                        // Get params from bp.xmls
                        XmlNode paramsXmlNode = null;
                        // Only direct children of the root element are searched, and the first one
                        // named "Params" is used.
                        var nodesLen = xml.DocumentElement.ChildNodes.Count;
                        for (var i = 0; i < nodesLen; i++)
                        {
                            var node = xml.DocumentElement.ChildNodes[i];
                            if (node.Name == "Params")
                            {
                                paramsXmlNode = node;
                                break;
                            }
                        }

                        // The "Params" node is deserialized through a node reader into
                        // ProjectParameters, with no further parsing of the rest of the file.
                        var ser = new XmlSerializer(typeof(ProjectParameters));
                        using (var xNodeReader = new XmlNodeReader(paramsXmlNode))
                        {
                            result = (ProjectParameters)ser.Deserialize(xNodeReader);
                        }
                    }
                }
            }
            
            return result;
        }

        public async Task CheckTaskQueueItemsValidity()
        {
            // Runs three passes over queue items and saves them all, together with any repeat
            // clones, in the single SaveChanges at the end.
            var now = DateTime.UtcNow;

            // Mark timed out queue items
            var timedOutQueueItems = await _db.TaskQueueItems
                .Where(w => w.Status == TaskQueueItemStatus.New && w.Task.TaskQueueStartTimeout != null &&
                                            w.Task.TaskQueueStartTimeout > 0 &&
                                            w.EntryTime.AddMinutes(w.Task.TaskQueueStartTimeout.Value) < now)
                .ToArrayAsync();

            foreach (var item in timedOutQueueItems)
            {
                item.Status = TaskQueueItemStatus.TimedOut;
                item.ProcessEndTime = DateTime.UtcNow;
                _db.Update(item);
                await RepeatIfNeeded(item);
            }

            // Mark processing queue items as failed, which doesn't have processing tasks
            var failedTaskQueueItems = await _db.TaskQueueItems
                .Where(w => w.Status == TaskQueueItemStatus.Processing && w.TaskHistory.Status != Status.InProgress).ToArrayAsync();

            foreach (var item in failedTaskQueueItems)
            {
                item.Status = TaskQueueItemStatus.Failed;
                item.ProcessEndTime = DateTime.UtcNow;
                _db.Update(item);
                await RepeatIfNeeded(item);
            }

            // Cancel new queue items whose tasks were deleted
            var newQueueItemsWithDeletedTasks = await _db.TaskQueueItems
                .Where(w => w.Status == TaskQueueItemStatus.New && w.Task.IsDeleted).ToArrayAsync();

            foreach (var item in newQueueItemsWithDeletedTasks)
            {
                item.Status = TaskQueueItemStatus.Canceled;
                item.ProcessEndTime = DateTime.UtcNow;
                _db.Update(item);
            }

            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Проверка и запуск заданий из очередей.
        /// Запуск должен проходить с определенной частотой, чтобы работали тайм-ауты очередей.
        /// </summary>
        /// <returns></returns>
        #region run task queue items

        [DisableConcurrentExecution(350)]
        [AutomaticRetry(Attempts = 0)]
        public async Task RunTaskQueueItems()
        {
            // Hangfire lets only one instance run at a time (350-second lock timeout) and does no
            // automatic retry. Every New item is visited oldest first by EntryTime.
            var newTaskQueueItems = await _db.TaskQueueItems
                .Where(queueItem => queueItem.Status == TaskQueueItemStatus.New).ToArrayAsync();
            var usedTaskQueueIds = newTaskQueueItems.Select(s => s.TaskQueueId).Distinct().ToArray();

            // Maps each queue id to its allowed robot license ids; an empty array means any vacant
            // license may be used.
            var licenses = _db.TaskQueues.Where(w => usedTaskQueueIds.Contains(w.Id))
                                         .Include( i => i.TaskQueueRobotLicenses);
            var taskQueueLicensesDictionary = await licenses.ToDictionaryAsync(k => k.Id, v => v.TaskQueueRobotLicenses.Select(s => s.RobotLicenseId).ToArray());

            // Licenses claimed earlier in this run, so that later items in the same run pick a
            // different vacant license.
            var usedLicenseIds = new List<int>();

            // Blocking rules: in a Default queue, one item that cannot start skips all later items
            // of that queue in this run. In a Hybrid queue, only later items of the same task are
            // skipped. So if item A of task 1 fails, item B of task 2 is skipped in a Default
            // queue but still tried in a Hybrid queue.
            var stoppedTaskQueueIds = new List<int>();
            var stoppedTaskIds = new List<int>();

            var currentDateTime = DateTime.UtcNow;
            foreach (var item in newTaskQueueItems.OrderBy(x => x.EntryTime))
            {
                if (stoppedTaskQueueIds.Contains(item.TaskQueueId) ||
                    stoppedTaskIds.Contains(item.TaskId))
                {
                    continue;
                }

                try
                {
                    // LastStartTime is stamped and saved before anything else. A save error here
                    // blocks the item's queue or task exactly like a failed start.
                    item.LastStartTime = currentDateTime;
                    _db.Update(item);
                    _db.SaveChanges();
                }
                catch (Exception processSaveQueueItemException)
                {
                    if (item.TaskQueue.Type == TaskQueueType.Default)
                    {
                        stoppedTaskQueueIds.Add(item.TaskQueueId);
                    }

                    if (item.TaskQueue.Type == TaskQueueType.Hybrid)
                    {
                        stoppedTaskIds.Add(item.TaskId);
                    }

                    continue;
                }

                bool isStartSuccessful = false;

                var task = await _db.Tasks.FindAsync(item.TaskId);

                var groups = task.Groups;
                // Groups parsing follows GetTaskGroupsByIdAsync: comma-separated ids, empty when
                // unset.
                int[] groupIds = (!string.IsNullOrEmpty(groups))
                    ? (groups).Split(",").Select(s => int.Parse(s)).ToArray()
                    : new int[0];

                // Vacant licenses for the task's groups are fetched by blocking. When the queue
                // lists allowed licenses, the list is narrowed to those, minus any claimed earlier
                // in this run.
                var vacantLicenses = _robotLicenseUtilizationService.GetVacantLicensesAsync(groupIds).Result;
                var availableLicenses = taskQueueLicensesDictionary[item.TaskQueueId];
                if (availableLicenses is not null && availableLicenses.Length > 0)
                {
                    vacantLicenses = vacantLicenses
                        .Where(w => availableLicenses.Any(a => a == w.Id) && !usedLicenseIds.Any(a => a == w.Id))
                        .ToList();
                }
                if (vacantLicenses.Count > 0)
                {
                    // The first remaining license is claimed for this run. The claim is dropped
                    // again below when no agent can be locked or the start fails.
                    var currentlyLockedLicenseId = vacantLicenses.First().Id;
                    usedLicenseIds.Add(currentlyLockedLicenseId);

                    var task2 = await GetTaskByIdAsync(item.TaskId, new[]
                    {
                        "TaskAgents",
                        "TaskAgents.Agent",
                        "Project",
                        "TaskParams",
                        "TaskParams.Data"
                    });

                    ParamsForSend sentParameters = null;
                    if (!string.IsNullOrEmpty(item.ProcessSentParameters))
                    {
                        sentParameters =
                            JsonConvert.DeserializeObject<ParamsForSend>(item.ProcessSentParameters);
                    }

                    // For an item tied to a process queue, the start only goes ahead while that
                    // queue still has New items. Otherwise the item is failed and skipped, and
                    // this path does not block the queue or task.
                    if (item.QueueId != null)
                    {
                        var isContinuingBpLogic =
                            _db.QueueItems.Any(queueItem =>
                                queueItem.QueueId == item.QueueId && queueItem.Status == QueueItemStatus.New);

                        if (!isContinuingBpLogic)
                        {
                            // If this task queue item (task with this task queue) running in new or another logic current process,
                            // it marked to failed and skip
                            item.Status = TaskQueueItemStatus.Failed;
                            item.ProcessEndTime = DateTime.UtcNow;
                            _db.Update(item);
                            await _db.SaveChangesAsync();
                            continue;
                        }
                    }

                    // With no free agent, or one that cannot be locked, the license claim is
                    // released and the item stays New for the next run.
                    var agent = _agentsService.GetFreeAgent(task2);
                    if (agent == null ||
                        !_agentsService.ConnectedAgentTrySetBusy(agent, true).Result)
                    {
                        usedLicenseIds.Remove(currentlyLockedLicenseId);
                    }
                    else
                    {
                        TaskStartStatus startResult;
                        try
                        {
                            // The TaskQueue start type skips the in-progress check in StartAsync,
                            // and the item id is stored on the connected agent.
                            startResult = await StartAsync(task2, StartType.TaskQueue, agent, item.ProcessId,
                                item.ProcessBlockId, sentParameters,
                                item.Id);
                        }
                        catch
                        {
                            _agentsService.ConnectedAgentTrySetBusy(agent, false).Wait();
                            throw;
                        }
                        if (startResult == TaskStartStatus.Success)
                        {
                            // Links the item to the newest history record by StartTime, which is
                            // the one StartAsync just inserted, so WriteRobotFinishedAsync can
                            // update it later.
                            item.Status = TaskQueueItemStatus.Processing;
                            var taskHistory = await GetActualTaskHistoryRecordAsync(task2);
                            item.TaskHistoryId = taskHistory.Id;

                            // For items started from a process block, the latest log entry for
                            // that block in the process's InProgress run is pointed at the new
                            // history record.
                            if (item.ProcessId is not null && item.ProcessBlockId is not null)
                            {
                                var processHistory =
                                    await _db.ProcessesHistorie.FirstOrDefaultAsync(x =>
                                        x.ProcessId == item.ProcessId && x.Status == Status.InProgress);
                                if(processHistory is not null)
                                {
                                    var currentLog = await _db.ProcessesLog
                                        .Where(log => log.ProcessHistoryId == processHistory.Id && log.BlockId == item.ProcessBlockId)
                                        .OrderByDescending(o => o.StartTime)
                                        .FirstOrDefaultAsync();
                                    currentLog.TaskHistoryId = taskHistory.Id;
                                    _db.Update(currentLog);
                                }
                            }

                            _db.Update(item);

                            _db.SaveChanges();
                            isStartSuccessful = true;
                        }
                        else
                        {
                            usedLicenseIds.Remove(currentlyLockedLicenseId);

                            // A failed start times the item out once LastStartTime minus EntryTime
                            // exceeds the timeout. Entered at 10:00, stamped at 10:20, with a
                            // 15-minute timeout, it becomes TimedOut; otherwise it stays New.
                            if (item.Task.TaskQueueStartTimeout != null)
                            {
                                var queueRunningTime = item.LastStartTime.Value - item.EntryTime;
                                if (queueRunningTime.TotalMinutes > item.Task.TaskQueueStartTimeout.Value)
                                {
                                    item.Status = TaskQueueItemStatus.TimedOut;
                                    item.ProcessEndTime = DateTime.UtcNow;
                                    await RepeatIfNeeded(item);
                                    _db.Update(item);
                                    _db.SaveChanges();
                                }
                            }

                            // Releases the agent claimed above, since no run is holding it.
                            _agentsService.ConnectedAgentTrySetBusy(agent, false).Wait();
                        }
                    }
                }

                // Every outcome except a successful start applies the blocking rules, including a
                // skipped item with no vacant license.
                if (!isStartSuccessful)
                {
                    if (item.TaskQueue.Type == TaskQueueType.Default)
                    {
                        stoppedTaskQueueIds.Add(item.TaskQueueId);
                    }

                    if (item.TaskQueue.Type == TaskQueueType.Hybrid)
                    {
                        stoppedTaskIds.Add(item.TaskId);
                    }
                }
            }

            await NotifyTaskQueueItemsChanged();
        }

        private async Task NotifyTaskQueueItemsChanged()
        {
            // Unlike NotifyTaskHistoryChangeAsync, this has no try/catch, so send errors reach the
            // caller.
            if (_databaseHubContext.Clients != null)
            {
                await _databaseHubContext.Clients
                        .Group(DataEventHub.Group_TaskQueuesObservers)
                        .SendAsync("TaskQueuesUpdate");
            }

        }
        #endregion

        /// <summary>
        /// Освобождение занятых лицензий и агентов при рестарте Мастера
        /// </summary>
        public void FreeResourcesOnMasterRestart()
        {
            // The license pass runs first and synchronously. In cluster mode it is the only step;
            // otherwise the remaining cleanup follows.
            UnlockLicensesSheduler().Wait();

            if (_configuration.IsCluster())
            {
                return;
            }


            // Every connected-agent row is deleted, since agents have to reconnect after a
            // restart.
            var connectedAgents = _db.ConnectedAgents.ToArray();
            _db.ConnectedAgents.RemoveRange(connectedAgents);

            _logger.LogInformation(
                "Free connected agents on startup.");

            // Closes every open license utilization by setting its end time to now.
            var usedLicenses = _db.LicenseUtilizations.Where(w => w.UtilizeEndTime == null).ToArray();
            if (usedLicenses.Length != 0)
            {
                foreach (var usedLicense in usedLicenses)
                {
                    usedLicense.UtilizeEndTime = DateTime.UtcNow;
                    _db.Update(usedLicense);
                }

                string unlockedRobotLicenseIds = string.Join(", ", usedLicenses.Select(s => s.RobotLicenseID));
                _logger.LogInformation("Unlocked licenses with database id: {0}", unlockedRobotLicenseIds);

            }

            // Marks every taken robot license as free again.
            var robotLicenses = _db.RobotLicenses.Where(license => license.IsFree == false).ToArray();
            foreach (var license in robotLicenses)
            {
                license.IsFree = true;
                _db.Update(license);
            }

            // Runs still marked InProgress are canceled with a restart comment, and Processing
            // queue items are canceled without repeating. New items are left for the queue runner.
            // Everything is saved in one SaveChanges.
            var tasks = _db.TasksHistory.Where(w => w.Status == Status.InProgress).ToArray();
            foreach (var task in tasks)
            {
                task.EndTime = DateTime.UtcNow;
                task.Status = Status.Canceled;
                task.Comment = "Stopped due to Master restart";
                _db.Update(task);
            }

            var taskQueueItems = _db.TaskQueueItems.Where(w => w.Status == TaskQueueItemStatus.Processing).ToArray();
            foreach (var taskQueueItem in taskQueueItems)
            {
                taskQueueItem.Status = TaskQueueItemStatus.Canceled;
                taskQueueItem.ProcessEndTime = DateTime.UtcNow;
                _db.Update(taskQueueItem);
            }


            _db.SaveChanges();
        }
        #region Check Agent Connectivity

        public void CheckAgentConnectivity()
        {
            // Removes connected-agent rows for which the hub's user lookup returns null, then
            // saves once.
            var connectedAgents = _db.ConnectedAgents.ToArray();
            foreach (var agent in connectedAgents)
            {
                var clients = _agentHubContext.Clients.User(agent.Name);
                if (clients == null)
                {
                    _db.ConnectedAgents.Remove(agent);
                }
            }
            _db.SaveChanges();
        }

        #endregion

        #region Lic Free Scheduler
        /// <summary>
        /// Hangfire allows a single running instance (60-second lock timeout) and no automatic
        /// retry. Each license marked as taken is re-read from the database before being judged.
        /// </summary>
        [DisableConcurrentExecution(60)]
        [AutomaticRetry(Attempts = 0)]
        public async Task UnlockLicensesSheduler()
        {
            Trace.WriteLine($"{DateTime.UtcNow.ToLongTimeString()} Start licenses free scheduler");

            var busyLicenses =
                await _db.RobotLicenses.AsNoTracking().Where(lic => lic.IsFree == false).ToListAsync();
            int cnt = 0;
            int _fixed = 0;
            foreach (var busyLicense in busyLicenses)
            {
                await _db.Entry(busyLicense).ReloadAsync();

                cnt++;
                // по моему, другой проверки тут не нужно, тк он и так был занят и это наш единственный шанс освободить лицензию
                // нужно просто быть крайне внимательными и не трогать лицензии, которые только что выделились

                var utilLicensesBusy = await _db.LicenseUtilizations.Where(utilLic =>
                        utilLic.RobotLicenseID == busyLicense.Id && utilLic.UtilizeEndTime == null)
                    .ToListAsync();

                // There are three outcomes. If the open utilization's agent is not connected, or
                // is connected with its ConnectedAgent row not busy, the license is freed and its
                // utilization rows are deleted. With no open utilizations, the license is just
                // marked free. A connected, busy agent keeps its license.
                if (utilLicensesBusy.Count > 0)
                {
                    // Only the agent of the first open utilization is considered, and its AgentID
                    // has to be set.
                    var agent = await _agentsService.GetAgentByIDAsync(utilLicensesBusy.First().AgentID.Value);

                    if (!_agentsService.IsAgentConnected(agent.Name).Result)
                    {
                        busyLicense.IsFree = true;

                        _db.RemoveRange(utilLicensesBusy);
                        _db.Update(busyLicense);
                        try
                        {
                            // Save errors are swallowed; _fixed counts only successful frees,
                            // while cnt counts every license checked.
                            await _db.SaveChangesAsync();
                            _fixed++;
                            continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    var connectedAgent = await _agentsService.GetConnectedAgentByName(agent.Name);

                    if (!connectedAgent.IsBusy)
                    {
                        busyLicense.IsFree = true;

                        _db.RemoveRange(utilLicensesBusy);
                        _db.Update(busyLicense);

                        try
                        {
                            await _db.SaveChangesAsync();
                            _fixed++;
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    try
                    {
                        busyLicense.IsFree = true;
                        _db.Update(busyLicense);

                        await _db.SaveChangesAsync();
                        _fixed++;
                    }
                    catch
                    {
                    }
                }
            }

            if (_fixed > 0)
            {
                // The trace line appears only when at least one license was freed, for example "2
                // of 5".
                Trace.WriteLine($"License free scheduler has completed. Congrats, {_fixed} of {cnt} is free now!");
            }
        }
        #endregion
        
        #region Check Connected Agent Scheduler
        public async Task CheckConnectedAgentScheduler()
        {
            // Visits every non-deleted agent. An agent that has a connected row but is not seen by
            // the hub gets its open runs closed as Disconnected and its row removed. An agent with
            // no row gets its open runs closed the same way, and a connected agent is left alone.
            var agents = await _db.Agents.Where(a => a.IsDeleted == false).AsNoTracking().ToListAsync();
            foreach(var agent in agents)
            {
                var connectedAgent = await _agentsService.GetConnectedAgentByName(agent.Name);
                bool needCheck = connectedAgent != null;
                if (needCheck)
                {
                    // А если он в базе все еще коннектед?
                    needCheck = !await _agentsService.IsAgentConnected(agent.Name);
                }
                if (needCheck)
                {
                    // а теперь точно, этот клиент уже никак не находится в signalHub, т.е. он отключился
                    // Сбрасываем все его связи
                    var ths = await GetProcessingTasksByAgentAsync(agent.Id);
                    // For each open run, the license is unlocked first, then
                    // WriteRobotFinishedAsync fails any linked queue item and may repeat it, and
                    // one audit entry is written per run.
                    foreach (var th in ths)
                    {
                        await _robotLicenseUtilizationService.UnlockLicenseByTaskAsync(th.TaskID);
                        await WriteRobotFinishedAsync(th, Status.Disconnected, "Agent is disconnected");
                        await _auditService.AddAuditRecord(
                            agent.Name,
                            LoggableAction.Disconnected,
                            "AgentService"
                            );
                    }
                    _db.ConnectedAgents.Remove(connectedAgent);
                    await _db.SaveChangesAsync();
                }
                else if (connectedAgent == null)
                {
                    // а этот клиент уже успел забыть, куда вошел. Просто обрабатываем его задачи как-будто он отключился
                    var ths = await GetProcessingTasksByAgentAsync(agent.Id);

                    foreach (var th in ths)
                    {
                        await _robotLicenseUtilizationService.UnlockLicenseByTaskAsync(th.TaskID);
                        await WriteRobotFinishedAsync(th, Status.Disconnected, "Agent is disconnected");
                        await _auditService.AddAuditRecord(
                            agent.Name,
                            LoggableAction.Disconnected,
                            "AgentService"
                        );
                    }
                }
            }
        }
        #endregion

        private async Task RepeatIfNeeded(TaskQueueItem itemToClone)
        {
            // Uses the loaded Task's IsRepeatable flag when available and queries it otherwise. A
            // task that no longer exists gives false.
            var needRepeat =
                itemToClone.Task?.IsRepeatable ??
                await _db.Tasks.Where(t => t.Id == itemToClone.TaskId).Select(s => s.IsRepeatable)
                    .FirstOrDefaultAsync();
            if (needRepeat)
            {
                // The clone copies the task, queue and process ids but not the parameters or
                // QueueId. Its EntryTime is now, so it goes to the back of the oldest-first order.
                // It is only added to the context, and the caller's SaveChanges writes it.
                var taskQueueItem = new TaskQueueItem()
                {
                    Status = TaskQueueItemStatus.New,
                    TaskId = itemToClone.TaskId,
                    TaskQueueId = itemToClone.TaskQueueId,
                    EntryTime = DateTime.UtcNow,
                    ProcessId = itemToClone.ProcessId,
                    ProcessBlockId = itemToClone.ProcessBlockId
                };

                _db.TaskQueueItems.Add(taskQueueItem);
            }
        }

        public async Task<string> GetInfo(int? id)
        {
            // A null id gives an empty string. Otherwise the result is the localized label, a
            // colon and a newline, followed by agent names one per line, for example label:\nA\nB
            // for agents A and B.
            if (id.HasValue)
            {
                var task = await _db.Tasks
                    .Include(task => task.TaskAgents)
                    .ThenInclude(taskAgents => taskAgents.Agent)
                    .FirstOrDefaultAsync(t => t.Id == id);

                var agentNames = string.Join("\n", task.TaskAgents.Select(s => s.Agent.Name));

                var info = new StringBuilder();
                info.Append(_localizer["TaskAgents"] + ":\n");
                info.Append(agentNames);
                return info.ToString(); 
            }
            return string.Empty;
        }
                
        #endregion
    }
}
