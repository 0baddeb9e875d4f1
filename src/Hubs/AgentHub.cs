/*
 * SignalR hub that robot agents connect to and call into; each call identifies the calling agent
 * from the connection context through GetAgentId, which throws when no agent id is present, so no
 * method runs for an anonymous connection. Connect and disconnect keep a map from agent id to its
 * current connection id, change that map under a per-agent named lock, and publish status changes
 * and audit records. A busy agent that drops is given sixty seconds to come back through a delayed
 * Quartz job; an idle one is reset at once, and any work item it still held is finished with
 * status InDeploy. Robot lifecycle callbacks (stopped, finished, exception, no licence) close the
 * agent's executing work item with a status chosen from its current state. The remaining methods
 * forward queue, parameter, credential, licence and log requests to services, always passing the
 * caller's agent id.
 */
using AutoMapper;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.AgentConnection;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Audit;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueueItems;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Logs;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Work;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.ClientInfoService;
using EVVIVIO.Master.Common.Configuration;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Exceptions;
using EVVIVIO.Master.Common.Extensions;
using EVVIVIO.Master.Common.Helpers;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.QueueServiceModels;
using EVVIVIO.Master.Common.SerializationTypes;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Infrastructure;
using Master.Extensions;
using Master.Models.AgentHubModels;
using Master.Models.ApiModels.Queues;
using Master.Models.HubModels.Logs;
using Master.QuartzJobs.AgentJobs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Quartz;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;


namespace Master.Hubs
{
    /// <summary>
    /// Every hub method and the connection itself require a Bearer token that satisfies the
    /// "HubTargetToken" policy; the agent id later read by HubClientIdentifier comes from this
    /// authenticated context.
    /// </summary>
    [Authorize(AuthenticationSchemes = "Bearer", Policy = "HubTargetToken")]
    public class AgentHub : Hub, EVVIVIO.RPA.Contracts.SignalR.Hubs.IAgentHub
    {
        private readonly IWorkItemLogsService _workItemLogsService;
        private readonly IWorkService _workService;
        private readonly IWorkItemsService _workItemsService;
        private readonly IWorkSoftStopRecordService _workSoftStopRecordService;
        private readonly IAgentsService _agentsService;
        /// <summary>
        /// Maps agent id to the hub connection id currently accepted for it. Connect, disconnect
        /// and ProcessAgentDisconnect compare against this entry to tell the live connection from a
        /// stale one.
        /// </summary>
        private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
        private readonly IAgentConnectionsService _agentConnectionsService;
        private readonly IAgentNotificationsService _agentNotificationsService;
        private readonly IRpaParameterHubService _rpaParameterHubService;
        private readonly IAuditService _auditService;
        private readonly IWorkItemResourcesManager _workItemResourcesManager;
        private readonly IDataQueueHubService _dataQueueHubService;
        private readonly IRobotNotificationService _robotNotificationService;
        private readonly ILogger<AgentHub> _logger;
        private readonly IMasterPreferencesService _masterPreferencesService;
        private readonly StreamingOptions _streamingOptions;
        private readonly IQuartzService _quartzService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Creates named locks. AgentConnectionLock, formatted with the agent id, serialises
        /// connect and disconnect handling for one agent, so an overlapping reconnect cannot
        /// interleave with the removal of the old entry.
        /// </summary>
        private readonly EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces.IMasterLockProvider _masterLockProvider;
        private readonly IAgentInfoStorageService _agentInfoStorageService;
        private readonly IDataQueueItemsService _dataQueueItemsService;

        /// <summary>
        /// All collaborators come from dependency injection. SignalR creates a hub instance for
        /// each invocation, so fields hold only these services; any state that must outlive one
        /// call lives in the injected services.
        /// </summary>
        public AgentHub(
            IWorkItemLogsService workItemLogsService,
            IWorkService workService,
            IWorkItemsService workItemsService,
            IWorkSoftStopRecordService workSoftStopRecordService,
            IAgentsService agentsService,
            IAgentHubConnectionService<long> agentHubConnectionService,
            IAgentConnectionsService agentConnectionsService,
            IAgentNotificationsService agentNotificationsService,
            IRpaParameterHubService rpaParameterHubService,
            IAuditService auditService,
            IWorkItemResourcesManager workItemResourcesManager,
            IDataQueueHubService dataQueueHubService,
            IRobotNotificationService robotNotificationService,
            ILogger<AgentHub> logger,
            IMasterPreferencesService masterPreferencesService,
            StreamingOptions streamingOptions,
            IQuartzService quartzService,
            IMapper mapper,
            EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces.IMasterLockProvider masterLockProvider,
            IAgentInfoStorageService agentInfoStorageService,
            IDataQueueItemsService dataQueueItemsService
            )
        {
            _workItemLogsService = workItemLogsService;
            _workService = workService;
            _workItemsService = workItemsService;
            _workSoftStopRecordService = workSoftStopRecordService;
            _agentsService = agentsService;
            _agentHubConnectionService = agentHubConnectionService;
            _agentConnectionsService = agentConnectionsService;
            _agentNotificationsService = agentNotificationsService;
            _rpaParameterHubService = rpaParameterHubService;
            _auditService = auditService;
            _workItemResourcesManager = workItemResourcesManager;
            _dataQueueHubService = dataQueueHubService;
            _robotNotificationService = robotNotificationService;
            _logger = logger;
            _masterPreferencesService = masterPreferencesService;
            _streamingOptions = streamingOptions;
            _quartzService = quartzService;
            _mapper = mapper;
            _masterLockProvider = masterLockProvider;
            _agentInfoStorageService = agentInfoStorageService;
            _dataQueueItemsService = dataQueueItemsService;
        }

        /// <summary>
        /// Two connection strategies are chosen by a feature flag. When
        /// RejectDuplicateAgentSession() returns false, the new connection replaces any earlier one
        /// under the agent lock. When it returns true, the older routine runs, and it aborts a
        /// second connection for an agent that already has one. Exceptions are logged and
        /// swallowed, so a failing connect does not surface to the client through this method.
        /// </summary>
        public override async Task OnConnectedAsync()
        {
            try
            {
                if (!MasterFeatureManager.RejectDuplicateAgentSession())
                {
                    // A detailed agent load here resolves the agent id before the lock name is
                    // built; it throws inside the try if the context carries no id.
                    var agent = await GetAgent(true);

                    var processLock = _masterLockProvider.CreateLock(string.Format(MasterLockNames.AgentConnectionLock, agent.Id));

                    // The lock is held across both the map update and base.OnConnectedAsync, so
                    // OnDisconnectedAsync for the same agent, which takes the same lock, sees
                    // either the old mapping or the finished new one.
                    using (processLock.Lock())
                    {
                        await OnConnectedAsyncNew(agent.Id);
                        await base.OnConnectedAsync();
                    }

                    return;
                }
                else
                {
                    await OnConnectedAsyncOld();
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error OnConnectedAsync");
            }
        }
        
        /// <summary>
        /// Rejects duplicates instead of replacing them. If the map already holds any connection
        /// for this agent, the new connection is aborted before any state changes.
        /// </summary>
        private async Task OnConnectedAsyncOld()
        {
            var hubClientIdentity = GetAgentId();
            
            if (IsAgentAlreadyConnectedToHub(hubClientIdentity.Id))
            {
                Context.Abort();
                return;
            }
            
            // ConnectAsync returns the connection state. Without an AgentId in it, the connection
            // stays open but is never mapped, notified or audited, and base.OnConnectedAsync is
            // not called.
            var connectionState = await _agentConnectionsService.ConnectAsync(hubClientIdentity);
            if (!connectionState.AgentId.HasValue)
            {
                return;
            }
            _agentHubConnectionService.AddOrUpdate(connectionState.AgentId.Value, Context.ConnectionId);
            await _agentNotificationsService.NotifyAgentsStatusChangedAsync(connectionState);

            // A Ping audit record is written only for fresh connections. Reconnections, as
            // ConnectAsync reports them, are not audited again.
            if (!connectionState.IsReconnection)
            {
                await _auditService.AddAuditRecord(new AuditRecord(connectionState.AgentName, LoggableAction.Ping, nameof(AgentHub), 
                    AccessorType: IpAddressHelper.GetFromSignalR(Context)));
            }
            await base.OnConnectedAsync();
        }

        /// <summary>
        /// A null agent id counts as "not connected", so the duplicate check never blocks an
        /// unidentified caller by itself.
        /// </summary>
        private bool IsAgentAlreadyConnectedToHub(long? agentId)
        {
            if (!agentId.HasValue)
            {
                return false;
            }
            
            var agentHubConnectionId = _agentHubConnectionService.GetConnection(agentId.Value);
            
            return !string.IsNullOrEmpty(agentHubConnectionId);
        }

        /// <summary>
        /// Runs under the per-agent lock. A different existing connection id is only logged as a
        /// warning and then overwritten, so the newest connection always becomes the live one for
        /// the agent.
        /// </summary>
        private async Task OnConnectedAsyncNew(long agentId)
        {
            var existingConnectionId = _agentHubConnectionService.GetConnection(agentId);
            if (!string.IsNullOrEmpty(existingConnectionId) && existingConnectionId != this.Context.ConnectionId)
            {
                _logger.LogWarning("Second connection for AgentId {agentId}", agentId);
            }
            
            // The map is updated before ConnectAsync. A disconnect of the replaced connection that
            // runs after this point therefore sees a mismatching id and is skipped.
            _agentHubConnectionService.AddOrUpdate(agentId, this.Context.ConnectionId);

            var connectionState = await _agentConnectionsService.ConnectAsync(this.GetAgentId());
            await _agentNotificationsService.NotifyAgentsStatusChangedAsync(connectionState);
            if (!connectionState.IsReconnection)
            {
                await _auditService.AddAuditRecord(new AuditRecord(connectionState.AgentName, LoggableAction.Ping, nameof(AgentHub),
                    AccessorType: IpAddressHelper.GetFromSignalR(Context)));
            }
        }
        
        /// <summary>
        /// Disconnect handling runs only for the connection currently mapped to the agent. A
        /// replaced connection returns early, so closing it never resets an agent that has already
        /// reconnected.
        /// </summary>
        public override async Task OnDisconnectedAsync(Exception exception)
        {
            var agent = await GetAgent(true);

            // This first comparison avoids taking the lock for stale connections; the same check
            // is repeated inside the lock because a new connection may replace the mapping while
            // this call waits for it.
            if (this.Context.ConnectionId != _agentHubConnectionService.GetConnection(agent.Id))
            {
                _logger.LogInformation("OnDisconnectedAsync AgentId {agentId} skipped", agent.Id);
                return;
            }

            var agentLock = this._masterLockProvider.CreateLock(string.Format(MasterLockNames.AgentConnectionLock, agent.Id));
            using (agentLock.Lock())
            {
                if (this.Context.ConnectionId != _agentHubConnectionService.GetConnection(agent.Id))
                {
                    _logger.LogInformation("OnDisconnectedAsync AgentId {agentId} skipped", agent.Id);
                    return;
                }

                _agentHubConnectionService.Remove(agent.Id);

                // A busy agent is not reset at once. It is marked Reconnecting and other clients
                // are told to wait, and CheckAgentReconnectionJob is scheduled to run after sixty
                // seconds with the agent id and the disconnect exception.
                if (agent.IsBusy)
                {
                    await _agentNotificationsService.NotifyAgentWaitReconnectingAsync(agent);
                    await _agentConnectionsService.SetAgentActionAsync(agent, AgentAction.Reconnecting);

                    var agentHubConnectionCheckModel = new AgentHubConnectionCheckModel
                    {
                        AgentId = agent.Id, Exception = exception
                    };
                    // The job name is the job's base key name with the agent's Key appended, which
                    // gives each agent its own delayed check job key within the same group.
                    var agentWaitReconnectJobKey = JobKey.Create(CheckAgentReconnectionJob.Key.Name+agent.Key.ToString(), 
                        CheckAgentReconnectionJob.Key.Group);

                    await _quartzService.FireAndForgetWithDelayAsync<CheckAgentReconnectionJob>(TimeSpan.FromSeconds(60), 
                        agentWaitReconnectJobKey, agentHubConnectionCheckModel, QuartzJobPriority.MasterServiceSystemPriority);
                }
                else
                {
                    // An idle agent is reset immediately and a Pong audit record marks the
                    // disconnection.
                    await ProcessAgentDisconnect(agent);
                    await _auditService.AddAuditRecord(agent.Name, LoggableAction.Pong, nameof(AgentHub), 
                        AccessorType: IpAddressHelper.GetFromSignalR(Context));
                }
            }
        }
        
        /// <summary>
        /// Public so it can also run outside a hub call. With a hub Context present, the passed
        /// agent must match the caller's identity or nothing happens, and it is then reloaded in
        /// detail. With no Context, the passed agent is used as given. isFailed is handed on to
        /// ResetAgentAsync.
        /// </summary>
        public async Task ProcessAgentDisconnect(Agent agent, Exception? exception = null, bool isFailed = false)
        {
            if (Context != null)
            {
                if (agent.Id != GetAgentId().Id)
                {
                    _logger.LogWarning("ProcessAgentDisconnect AgentId {agentId} does not match the connection", agent.Id);
                    return;
                }

                agent = await GetAgent(true);
            }

            try
            {
                // A work item still attached to the agent is finished with status InDeploy and the
                // reason "Agent is disconnected", and its email notification is evaluated before
                // the agent is reset.
                if (agent.CurrentWorkItemId.HasValue)
                {
                    await _workService.WriteRobotFinishedAsync(new WorkItemFinishModel(agent.CurrentWorkItemId.Value,
                        WorkStatus.InDeploy, null, "Agent is disconnected"));
                    await ProcessEmailNotification(agent.CurrentWorkItemId.Value, agent, WorkStatus.InDeploy);
                }

                await _agentConnectionsService.ResetAgentAsync(agent, isFailed);
                // Other clients receive a disconnected status with an empty client version.
                await _agentNotificationsService.NotifyAgentsStatusChangedAsync(new ConnectionState
                {
                    AgentId = agent.Id,
                    AgentName = agent.Name,
                    HostId = agent.HostId,
                    ClientVersion = string.Empty,
                    IsConnected = false
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AgentHub disconnect error");
            }
            // Runs whether or not the reset above threw, because the catch only logs.
            await base.OnDisconnectedAsync(exception);
        }

        /// <summary>
        /// Records the agent's client version on the agent and, when one is executing, on its
        /// current work item, and announces the agent as connected with that version. It returns
        /// the master's own version to the agent. Errors are logged and rethrown, so the caller
        /// sees the failure.
        /// </summary>
        public async Task<string> Version(string agentVersion)
        {
            try
            {
                var agent = await GetAgent();

                await _agentConnectionsService.SetClientVersionAsync(agent, agentVersion);

                var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
                if (workItem != null)
                {
                    await _workService.SetClientVersionAsync(workItem.Id, agentVersion);
                }

                await _agentNotificationsService.NotifyAgentsStatusChangedAsync(new ConnectionState
                {
                    AgentId = agent.Id,
                    AgentName = agent.Name,
                    HostId = agent.HostId,
                    ClientVersion = agentVersion,
                    IsConnected = true
                });

                return _masterPreferencesService.MasterVersion;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Version");
                throw;
            }
        }

        /// <summary>
        /// Gives the agent its streaming settings as strings. FrameRate is converted with ToString,
        /// so a frame rate of 25 is sent as "25". Task.FromResult only fits the synchronous
        /// dictionary into the async signature.
        /// </summary>
        public async Task<Dictionary<string, string>> GetConfiguration()
        {
            var result = await Task.FromResult(new Dictionary<string, string>
            {
                { nameof(StreamingOptions.AgentsRtsp), _streamingOptions.AgentsRtsp },
                { nameof(StreamingOptions.FrameRate), _streamingOptions.FrameRate.ToString() },
            });
            
            return result;
        }

        /// <summary>
        /// The licence error status is written only when the agent's executing item is in progress.
        /// A missing or finished item leaves everything unchanged.
        /// </summary>
        public async Task OnRobotNoVacantLicense(string message)
        {
            var agent = await GetAgent();
            var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
            if (workItem != null && workItem.InProgress)
            {
                await _workService.WriteRobotFinishedAsync(new WorkItemFinishModel(workItem.Id,  WorkStatus.ErrorLicenseNotVacant, 
                    null, message));
            }
        }

        /// <summary>
        /// A null dictionary is ignored. Otherwise the remote IP, when known, is written into the
        /// "IP" entry, replacing any value the agent sent, and all entries are flattened to "Key:
        /// Value" pairs joined by ", ". For example {OS: Win, User: bot} becomes "OS: Win, User:
        /// bot". That string is stored as client info and used as the audit comment.
        /// </summary>
        public async Task UpdateAgentInfo(Dictionary<string, string> agentData)
        {
            if (agentData == null)
            {
                return;
            }
            
            var agent = await GetAgent();

            var ipAdress = Context.GetHttpContext()?.Connection.RemoteIpAddress;
            if (ipAdress != null)
            {
                agentData["IP"] = ipAdress.ToString();
            }

            var agentsData = agentData.Select(s => s.Key + ": " + s.Value).ToArray();
            string agentDataString = string.Join(", ", agentsData);

            await _agentConnectionsService.SetClientInfoAsync(agent, agentDataString);

            await _auditService.AddAuditRecord(agent.Name, LoggableAction.Update, nameof(AgentHub), 
                agent.Id.ToString(), agentDataString, agent.Name, IpAddressHelper.GetFromSignalR(Context));
        }
        
        /// <summary>
        /// Final status depends on why the robot stopped. An item already in ExecutionTimeout
        /// becomes Failed with the reason "Stopped due to execution timeout."; any other
        /// in-progress item becomes Aborted with no reason. The agent's message is stored as
        /// ErrorDetails in both cases, and the email notification uses the same chosen status.
        /// Errors are logged, not rethrown.
        /// </summary>
        public async Task OnRobotStoped(string message)
        {
            var agent = await GetAgent(true);
            try
            {
                Trace.WriteLine("Пришло сообщение от агента " + agent.Name + ", о принудительной остановке робота");
                var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
                if (workItem is not null && workItem.InProgress)
                {
                    await _workService.WriteRobotFinishedAsync(new WorkItemFinishModel(workItem.Id, 
                        workItem.WorkStatus == WorkStatus.ExecutionTimeout ? WorkStatus.Failed : WorkStatus.Aborted,
                        ErrorDetails: message, 
                        Reason: workItem.WorkStatus == WorkStatus.ExecutionTimeout ? $"Stopped due to execution timeout." : null));
                    await this.ProcessEmailNotification(workItem.Id, agent, workItem.WorkStatus == WorkStatus.ExecutionTimeout ? WorkStatus.Failed : WorkStatus.Aborted);
                }
                else
                {
                    // This branch also covers an item that exists but is no longer in progress;
                    // its resources are handed to ReleaseAsync.
                    _logger.LogError("Robot stopped, workItem not found");
                    await _workItemResourcesManager.ReleaseAsync(workItem);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "RobotStop error");
            }
        }

        /// <summary>
        /// A normal finish maps to Ok, unless a soft stop was requested on the item, in which case
        /// it is recorded as Aborted. A missing item, or one that is not in progress, is only
        /// logged. No email notification is sent on this path.
        /// </summary>
        public async Task OnRobotFinished(string message)
        {
            var agent = await GetAgent();
            var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
            if (workItem == null)
            {
                _logger.LogError("WorkItem for agent {AgentId} not found", agent.Id);
                return;
            }

            if (workItem.InProgress)
            {
                WorkStatus status = WorkStatus.Ok;
                if (workItem.SoftStopFlag)
                {
                    status = WorkStatus.Aborted;
                }

                await _workService.WriteRobotFinishedAsync(new WorkItemFinishModel(workItem.Id, status, 
                    ErrorDetails: message));
            }
            else
            {
                this._logger.LogError("WorkItem {WorkItemId} not in progress", workItem.Id);
            }
        }
        
        /// <summary>
        /// A script error finishes an in-progress item as ScriptError with the agent's message and
        /// evaluates the email notification. An item that is not in progress only has its resources
        /// released. A missing item is only logged, together with the reported exception text.
        /// </summary>
        public async Task OnRobotException(string message)
        {
            var agent = await GetAgent(true);
            var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
            if (workItem == null)
            {
                this._logger.LogError("WorkItem for AgentId {AgentId} not found. Robot exception: {Exception}", agent.Id, message);
                return;
            }
            
            if (workItem.InProgress)
            {
                await _workService.WriteRobotFinishedAsync(
                    new WorkItemFinishModel(workItem.Id, WorkStatus.ScriptError, message));
                await this.ProcessEmailNotification(workItem.Id, agent, WorkStatus.ScriptError);
            }
            else
            {
                this._logger.LogError("Robot on exception stopped, workItem is not working");
                await _workItemResourcesManager.ReleaseAsync(workItem);
            }
        }

        /// <summary>
        /// Returns the licence string locked for this agent, or an empty string when none is
        /// locked, when it is empty, or when any exception occurs. The caller therefore cannot tell
        /// "no licence" from a failure.
        /// </summary>
        public async Task<string> GetLicense()
        {
            try
            {
                var agent = await GetAgent();
                var license = await _workItemResourcesManager.GetLockedLicenseAsync(agent);
                if (license == null || string.IsNullOrEmpty(license.License))
                {
                    return "";
                }
                return license.License;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Four conditions must all hold before an email is sent: the service is present, error
        /// notifications are enabled globally, the agent has a notification email, and its
        /// NotificationStatuses include the given status according to IsNotificationNeeded. A
        /// failed send is logged and does not fail the calling robot callback.
        /// </summary>
        private async Task ProcessEmailNotification(long workItemId, Agent agent, WorkStatus workStatus)
        {
            var isErrorNotificationEnabled = _robotNotificationService != null && await _robotNotificationService.IsErrorNotificationEnabledAsync();
            if (isErrorNotificationEnabled && !string.IsNullOrEmpty(agent.Detailed.NotificationEmail))
            {
                if (agent.Detailed.NotificationStatuses.HasValue)
                {
                    if (_robotNotificationService.IsNotificationNeeded(agent.Detailed.NotificationStatuses.Value, workStatus))
                    {
                        try
                        {
                            await _robotNotificationService.SendRobotErrorNotificationAsync(workItemId, agent, CancellationToken.None);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "An error occured while sending email notification about robot error");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one log line for the caller's agent. A null message is stored as an empty string,
        /// and the write happens under an agent lock so lines from the same agent are written one
        /// at a time. Errors are logged with the message and not rethrown.
        /// </summary>
        public async Task SendLogMessage(string logDate, string logLevel, string logMessage)
        {
            try
            {
                logMessage ??= "";
                var hubClient = GetAgentId();

                var agentLock = _masterLockProvider.CreateLock(string.Format(MasterLockNames.AgentLock, hubClient));
                using (agentLock.Lock())
                {
                    await _workItemLogsService.WriteLog(hubClient.Id!.Value, logDate, logLevel, logMessage);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "AgentHub SendLog error. Log message:{LogMessage}", logMessage);
            }
        }

        /// <summary>
        /// A null batch or an empty message list returns without work. The batch is mapped with
        /// AutoMapper and its AgentId is always overwritten with the caller's id, so a client
        /// cannot write logs for another agent. On failure every message is logged as "[Level]Date:
        /// Message", one per line.
        /// </summary>
        public async Task SendLogMessages(LogsBatch logsBatch)
        {
            if (logsBatch?.LogMessages == null || !logsBatch.LogMessages.Any())
            {
                return;
            }

            try
            {
                var logsBatchModel = _mapper.Map<LogsBatchModel>(logsBatch);
                logsBatchModel.AgentId = GetAgentId().Id!.Value;

                await _workItemLogsService.WriteLogsAsync(logsBatchModel);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "AgentHub SendLog error. Log message: {LogMessage}",
                    string.Join("\r\n",
                        logsBatch.LogMessages.Select(l => $"[{l.Level}]{l.Date}: {l.Message}")));
            }
        }

        /// <summary>
        /// A user-initiated disconnect is processed only when the agent's state is not already one
        /// of AgentStates.DisconnectedStates, so repeating the request does not reset the agent
        /// again.
        /// </summary>
        public async Task OnAgentDisconnectByUser()
        {
            var agent = await GetAgent(true);
            if (!AgentStates.DisconnectedStates.Contains(agent.State))
            {
                await ProcessAgentDisconnect(agent, new Exception("Agent was disconnected by user"));
            }
        }

        /// <summary>
        /// Enqueues raw data with default item settings and returns the service's key and message
        /// pair, the key cast to int for the contract.
        /// </summary>
        public async Task<KeyValuePair<int, string>> PushElementToQueue(string queueName, string data)
        {
            var result = await _dataQueueHubService.EnqueueAsync(queueName, new DataQueueItemModelNew(data), GetAgentId().Id!.Value);
            return new KeyValuePair<int, string>((int)result.Key, result.Value);
        }

        /// <summary>
        /// The request is mapped to a draft model and enqueued as a draft; the return shape matches
        /// PushElementToQueue.
        /// </summary>
        public async Task<KeyValuePair<int, string>> PushDraftElementToQueue(PushDraftElementToQueueRequest request)
        {
            var model = this._mapper.Map<PushDraftQueueItemModel>(request);

            var result = await _dataQueueHubService.EnqueueDraftAsync(model, GetAgentId().Id!.Value);
            return new KeyValuePair<int, string>((int)result.Key, result.Value);
        }

        /// <summary>
        /// Enqueues a fully described, non-draft item, then reloads it by the returned key, so the
        /// agent receives the stored item rather than the values it sent.
        /// </summary>
        public async Task<QueueItemApiData?> PushElementToQueueExtended(string queueName, string data, int priority, DateTime? postponeDate, DateTime? deadlineDate,
            string comment, string reference, bool isReferenceUnique, string inputData, string table)
        {
            var result = await _dataQueueHubService.EnqueueAsync(queueName, 
                new DataQueueItemModelNew{Data =data, Priority = priority, PostponeDate = postponeDate, 
                    DeadlineDate = deadlineDate, Comment = comment, Reference = reference, IsReferenceUnique = isReferenceUnique, 
                    InputData = inputData, Table = table,
                    IsDraft = false}, GetAgentId().Id!.Value);
            return await _dataQueueHubService.GetQueueItemApiDataAsync(result.Key);
        }

        public async Task<QueueItemApiData?> PushElementToQueueExtendedV2(QueueItemPushApiInputData requestData)
        {
            // A missing priority defaults to 1, so Priority null becomes 1 and Priority 5 stays 5.
            // Unlike the extended version, this one also passes SlaTotal.
            int priority = requestData.Priority == null ? 1 : requestData.Priority.Value;
            var result = await _dataQueueHubService.EnqueueAsync(requestData.QueueName,
                new DataQueueItemModelNew
                {
                    Data = requestData.Data,
                    Priority = priority,
                    PostponeDate = requestData.PostponeDate,
                    DeadlineDate = requestData.DeadlineDate,
                    Comment = requestData.Comment,
                    Reference = requestData.Reference,
                    IsReferenceUnique = requestData.IsReferenceUnique,
                    InputData = requestData.InputData,
                    Table = requestData.Table,
                    IsDraft = false,
                    SlaTotal = requestData.SlaTotal,
                }, GetAgentId().Id!.Value);
            return await _dataQueueHubService.GetQueueItemApiDataAsync(result.Key);
        }

        /// <summary>
        /// Draft counterpart of PushElementToQueueExtendedV2; it returns the stored draft item
        /// loaded by its new key.
        /// </summary>
        public async Task<QueueItemApiData?> PushDraftElementToQueueExtendedV2(PushDraftElementToQueueRequest request)
        {
            var model = _mapper.Map<PushDraftQueueItemModel>(request);
            var result = await _dataQueueHubService.EnqueueDraftAsync(model, GetAgentId().Id!.Value);
            return await _dataQueueHubService.GetQueueItemApiDataAsync(result.Key);
        }

        /// <summary>
        /// Dequeues with empty filter parameters. The connection's abort token is passed so the
        /// service can stop waiting when the agent disconnects. Null means no item was returned.
        /// </summary>
        public async Task<KeyValuePair<int, string>?> GetElementFromQueue(string queueName)
        {
            var result = await _dataQueueHubService.DequeueAsync(queueName, new DataQueueItemParameters(), GetAgentId().Id!.Value, Context.ConnectionAborted);
            return result == null ? null : new KeyValuePair<int, string>((int)result.Value.Key, result.Value.Value);
        }

        /// <summary>
        /// The filter takes reference, priority and comment; a null useReferenceStartsWith is
        /// treated as false. The dequeued item is then reloaded by key as full API data.
        /// </summary>
        public async Task<QueueItemApiData?> GetElementFromQueueExtended(string queueName, string reference, int? priority, string comment, bool? useReferenceStartsWith)
        {
            var result = await _dataQueueHubService.DequeueAsync(queueName, new DataQueueItemParameters(reference, priority, comment, useReferenceStartsWith ?? false), GetAgentId().Id!.Value, Context.ConnectionAborted);
            if (result != null)
            {
                return await _dataQueueHubService.GetQueueItemApiDataAsync(result.Value.Key);
            }
            return null;
        }

        /// <summary>
        /// Behaves exactly like GetElementFromQueueExtended; both exist as separate hub methods for
        /// clients that call either name.
        /// </summary>
        public async Task<QueueItemApiData?> GetElementFromQueueExtendedV2(string queueName, string reference, int? priority, string comment, bool? useReferenceStartsWith)
        {
            var result = await _dataQueueHubService.DequeueAsync(queueName, new DataQueueItemParameters(reference, priority, comment, useReferenceStartsWith ?? false), GetAgentId().Id!.Value, Context.ConnectionAborted);
            if (result != null)
            {
                return await _dataQueueHubService.GetQueueItemApiDataAsync(result.Value.Key);
            }
            return null;
        }

        /// <summary>
        /// Reports the outcome of processing the item with only a success flag; the extended
        /// variants also carry error details and output data.
        /// </summary>
        public async Task ConfirmQueueItemProcessFinish(int id, bool isSuccess)
        {
            await _dataQueueHubService.ConfirmProcessFinishAsync(new DataQueueItemConfirmModel(id, isSuccess), GetAgentId().Id!.Value);
        }

        public async Task ConfirmQueueItemProcessFinishExtended(int id, bool isSuccess, string errorComment, QueueItemErrorType? errorType, string errorDetails,
            string outputData)
        {
            await _dataQueueHubService.ConfirmProcessFinishAsync(new DataQueueItemConfirmModel(id, isSuccess, errorComment, errorType, errorDetails,
                outputData), GetAgentId().Id!.Value);
        }

        /// <summary>
        /// Same body as ConfirmQueueItemProcessFinishExtended.
        /// </summary>
        public async Task ConfirmQueueItemProcessFinishExtendedV2(int id, bool isSuccess, string errorComment, QueueItemErrorType? errorType, string errorDetails,
            string outputData)
        {
            await _dataQueueHubService.ConfirmProcessFinishAsync(new DataQueueItemConfirmModel(id, isSuccess, errorComment, errorType, errorDetails,
                outputData), GetAgentId().Id!.Value);
        }

        public async Task CancelQueueItem(int id, string comment)
        {
            await _dataQueueHubService.CancelAsync(id, comment, GetAgentId().Id!.Value);
        }

        public async Task<QueueItemStatus?> GetQueueItemStatus(int id)
        {
            var result = await _dataQueueHubService.GetStatusAsync(id, GetAgentId().Id!.Value);
            return result;
        }

        /// <summary>
        /// The queue name is resolved first, so an unknown name throws before any search. Priority
        /// is passed as null and only status, creation dates and maxItems filter the results.
        /// </summary>
        public async Task<List<QueueItemApiData>> GetQueueItemsByFilters(string queueName, int maxItems, string statuses,
            DateTime? creationStartDate, DateTime? creationEndDate)
        {
            var queue = await GetQueueAsync(queueName);

            return await _dataQueueHubService.GetByFiltersAsync(
                new QueueItemsModelFilters(queue.Id, statuses, creationStartDate, creationEndDate, null, maxItems: maxItems), GetAgentId().Id!.Value);
        }

        public async Task<List<QueueItemApiData>> GetQueueItemsByFiltersExtended(string queueName, int maxItems, string statuses,
            DateTime? creationStartDate, DateTime? creationEndDate, int? priority, string reference, string comment,
            QueueItemErrorType? errorType, string errorComment)
        {
            var queue = await GetQueueAsync(queueName);

            return await _dataQueueHubService.GetByFiltersAsync(new QueueItemsModelFilters(queue.Id, statuses, creationStartDate, creationEndDate, priority,
                reference, errorComment: errorComment,comment: comment, errorType: errorType, maxItems:maxItems), GetAgentId().Id!.Value);
        }

        /// <summary>
        /// Adds UseReferenceStartsWith and skipCount (from SkipItems) to the extended filter, which
        /// allows the agent to page through results with SkipItems and MaxItems.
        /// </summary>
        public async Task<List<QueueItemApiData>> GetQueueItemsByFiltersExtendedV2(QueueItemFilterApiInputData inputData)
        {
            var queue = await GetQueueAsync(inputData.QueueName);

            return await _dataQueueHubService.GetByFiltersAsync(new QueueItemsModelFilters(queue.Id, inputData.Statuses, 
                inputData.CreationStartDate, inputData.CreationEndDate, inputData.Priority,
                inputData.Reference, inputData.UseReferenceStartsWith, errorComment: inputData.ErrorComment,
                comment: inputData.Comment, errorType: inputData.ErrorType, maxItems: inputData.MaxItems, skipCount:inputData.SkipItems), GetAgentId().Id!.Value);
        }

        public async Task SetCommentForElement(int itemId, string comment)
        {
            await _dataQueueHubService.SetCommentAsync(itemId, comment, GetAgentId().Id!.Value);
        }

        public async Task PostponeElement(int itemId, DateTime postponeDate, int? priority)
        {
            await _dataQueueHubService.PostponeAsync(itemId, postponeDate, priority, GetAgentId().Id!.Value);
        }

        /// <summary>
        /// Only a Draft item may be promoted; any other status throws BusinessLogicException before
        /// anything changes. The input data is merged into the element before its status becomes
        /// New and it is saved.
        /// </summary>
        public async Task ChangeElementStatusFromDraftToNew(int queueItemId, Dictionary<string, object> inputData)
        {
            var element = await _dataQueueHubService.GetByIdAsync(queueItemId, GetAgentId().Id!.Value);
            if (element.Status != QueueItemStatus.Draft)
            {
                throw new BusinessLogicException("Element must be in status 'Draft'");
            }
            element.UpdateInputData(inputData);
            element.Status = QueueItemStatus.New;
            await _dataQueueHubService.UpdateAsync(element, GetAgentId().Id!.Value);
        }

        /// <summary>
        /// Available only while the UseNewMethodForCloningDataQueueItem feature flag is on;
        /// otherwise it throws NotSupportedException. The response carries only the new item's id.
        /// </summary>
        public async Task<EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Response.DataQueueItemCloneHubResponse?> CloneDataQueueItem(EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Request.DataQueueItemCloneHubRequest request)
        {
            if (!MasterFeatureManager.UseNewMethodForCloningDataQueueItem())
            {
                throw new NotSupportedException("Method not suported when feature flag \"UseNewMethodForCloningDataQueueItem\" is disabled");
            }

            var model = _mapper.Map<DataQueueItemModelCloneV2>(request);
            long newDataQueueItemId = await _dataQueueItemsService.CloneQueueItemAsync(model);
            return new EVVIVIO.RPA.Contracts.SignalR.Model.AgentHub.Response.DataQueueItemCloneHubResponse()
            {
                NewDataQueueItemId = newDataQueueItemId
            };
        }

        /// <summary>
        /// Reads a stored parameter value by id; the caller's agent id is passed along with the
        /// lookup.
        /// </summary>
        public async Task<string> GetValueById(int dataId)
        {
            var value = await  _rpaParameterHubService.GetValueById(dataId, GetAgentId().Id!.Value);
            return value;
        }

        /// <summary>
        /// Key-based counterpart of GetValueById; its return type allows null.
        /// </summary>
        public async Task<string?> GetValueByKey(string key)
        {
            var value = await _rpaParameterHubService.GetValueByKey(key, GetAgentId().Id!.Value);
            return value;
        }

        /// <summary>
        /// Reads a credential by id, passing the caller's agent id along with the lookup.
        /// </summary>
        public async Task<string> GetCredentialById(int dataId)
        {
            var value =  await _rpaParameterHubService.GetCredentialById(dataId, GetAgentId().Id!.Value);
            return value;
        }

        public async Task<string?> GetCredentialByKey(string key)
        {
            var value = await _rpaParameterHubService.GetCredentialByKey(key, GetAgentId().Id!.Value);
            return value;
        }

        /// <summary>
        /// Updates an existing value by id. The key-based SetValueByKey below creates the entry
        /// when it is missing.
        /// </summary>
        public async Task SetValueById(int dataId, string value)
        {
           await _rpaParameterHubService.UpdateByIdAsync(dataId, GetAgentId().Id!.Value, value);
        }

        public async Task SetValueByKey(string key, string value)
        {
           await _rpaParameterHubService.UpdateOrCreateByKeyAsync(key, GetAgentId().Id!.Value, value);
        }

        /// <summary>
        /// Like SetValueById, but also updates the description and type from the data model.
        /// </summary>
        public async Task UpdateDataById(DataModel data)
        {
            await _rpaParameterHubService.UpdateByIdAsync(data.Id, GetAgentId().Id!.Value, data.Value, data.Description, data.Type);
        }

        /// <summary>
        /// Update-or-create by key, also carrying description and type from the data model.
        /// </summary>
        public async Task UpdateOrCreateDataByKey(DataModel data)
        {
            await _rpaParameterHubService.UpdateOrCreateByKeyAsync(data.Key, GetAgentId().Id!.Value, data.Value, data.Description, data.Type);
        }

        /// <summary>
        /// Reports false when the agent has no executing item; otherwise the soft stop service
        /// decides for the current item.
        /// </summary>
        public async Task<bool> CheckSoftStopFlag()
        {
            var agent = await GetAgent(false);
            var workItem = await _workItemsService.GetExecutingItemByAgentAsync(agent.Id);
            if (workItem == null)
            {
                return false;
            }

            var softStopFlag = await _workSoftStopRecordService.CheckActualSoftStopAsync(workItem, true);
            return softStopFlag;
        }

        /// <summary>
        /// Loads the calling agent. Passing true requests the detailed form, which
        /// ProcessEmailNotification needs for agent.Detailed.
        /// </summary>
        private async Task<Agent> GetAgent(bool detailed = false)
        {
            var result = await _agentsService.GetAgentByIdAsync(GetAgentId().Id!.Value, detailed);
            return result;
        }
        
        
        /// <summary>
        /// Central identity check. It throws ArgumentException when the context carries no agent
        /// id, so every "GetAgentId().Id!.Value" in this hub has a value by the time it is read.
        /// </summary>
        private HubClientIdentifier GetAgentId()
        {
            var hubClient = new HubClientIdentifier(Context);
            if (!hubClient.Id.HasValue)
            {
                throw new ArgumentException("AgentId");
            }
            return hubClient;
        }
        
        /// <summary>
        /// Turns a missing queue into an exception whose message names the queue, so the filter
        /// methods never receive a null queue.
        /// </summary>
        private async Task<DataQueue> GetQueueAsync(string queueName)
        {
            var queue = await _dataQueueHubService.GetQueueByNameAsync(queueName, GetAgentId().Id!.Value);

            if (queue == null)
            {
                throw new Exception("Queue with the name '" + queueName + "' does not exist");
            }
            
            return queue;
        }

        /// <summary>
        /// Stores the structured client info for the agent and audits it with the info's own
        /// comment string. Unlike UpdateAgentInfo, the audit's accessor is an empty string, not the
        /// remote IP.
        /// </summary>
        public async Task UpdateAgentInfoExtAsync(EVVIVIO.RPA.Contracts.SignalR.Model.ClientInfo agentClientInfo)
        {
            var agent = await GetAgent();
            await _agentInfoStorageService.UpdateClientInfoAsync(agent.Id, agentClientInfo);
            await _auditService.AddAuditRecord(agent.Name, LoggableAction.Update, nameof(AgentHub),
                agent.Id.ToString(), agentClientInfo.GetAuditCommentString(), agent.Name, "");
        }
    }
}
