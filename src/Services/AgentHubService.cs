/*
 * Lets the server drive remote agents over the AgentHub SignalR hub. Commands such as disconnect,
 * run and stop go to every connection of the user named agentName, and no reply is awaited.
 * Request/response calls instead look up one connection id for agentId and await the agent's
 * return value through InvokeAsync. Each awaited call is bounded by a 30-second token. Any failure
 * is logged and turned into a fallback result (empty bytes, empty string or an Offline state), so
 * callers never see the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Master.Hubs;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.RPA.Contracts.SignalR.Model;

namespace Master.Services
{
    public class AgentHubService : IAgentHubService
    {
        /// <summary>
        /// Seconds each InvokeAsync call waits for an agent's reply before its token cancels the
        /// call.
        /// </summary>
        private const int CancellationTokenTimeOut = 30;

        private readonly IHubContext<AgentHub> _hubContext;
        /// <summary>
        /// Maps numeric agent ids to SignalR connection ids; InvokeAsync targets one connection, so
        /// the request methods go through this instead of the user name.
        /// </summary>
        private readonly IAgentHubConnectionService<long> _agentHubConnectionService;
        private readonly ILogger<AgentHubService> _logger;

        public AgentHubService(IHubContext<AgentHub> hubContext, IAgentHubConnectionService<long> agentHubConnectionService, ILogger<AgentHubService> logger)
        {
            _hubContext = hubContext;
            _agentHubConnectionService = agentHubConnectionService;
            _logger = logger;
        }

        public async Task DisconnectAsync(string agentName)
        {
            // Clients.User reaches every connection authenticated as agentName, so an agent with
            // several connections receives Disconnect on each.
            await _hubContext.Clients.User(agentName).SendAsync("Disconnect");
        }

        /// <summary>
        /// Returns the screenshot bytes, or an empty array after a timeout or any error, so a
        /// length of zero means no image arrived.
        /// </summary>
        public async Task<byte[]> RequestScreenAsync(long agentId)
        {
            var connectionId = _agentHubConnectionService.GetConnection(agentId);
            var imageData = Array.Empty<byte>();

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(CancellationTokenTimeOut));

            try
            {
                // The token cancels the wait after 30 seconds and raises
                // OperationCanceledException, caught first so timeouts are logged apart from other
                // failures.
                imageData = await _hubContext.Clients.Client(connectionId).InvokeAsync<byte[]>("RequestScreenshot", cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogWarning(ex, "Agent {AgentId} request screen timed out", agentId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Agent {AgentId} request screen failed", agentId);
            }

            return imageData;
        }

        /// <summary>
        /// processCount and logCount are passed to the agent unchanged; the JSON reply is returned,
        /// or string.Empty on timeout or error.
        /// </summary>
        public async Task<string> RequestDiagnosticDataAsync(long agentId, int processCount, int logCount)
        {
            var connectionId = _agentHubConnectionService.GetConnection(agentId);
            var diagnosticDataJson = string.Empty;

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(CancellationTokenTimeOut));

            try
            {
                diagnosticDataJson = await _hubContext.Clients.Client(connectionId).InvokeAsync<string>("RequestDiagnosticData", processCount, logCount, cts.Token);
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogWarning(ex, "Agent {AgentId} request diagnostic data timed out", agentId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Agent {AgentId} request diagnostic data failed", agentId);
            }

            return diagnosticDataJson;
        }

        public async Task RunRobotAsync(string agentName, byte[] fileR, string entryPoint, string sentParameters)
        {
            _logger.LogInformation("RunRobotAsync Agent = {agentName}", agentName);
            await _hubContext.Clients.User(agentName).SendAsync("RunRobot", fileR, entryPoint, sentParameters);
        }

        public async Task RunRobotWithoutProjectBinaryAsync(string agentName, string fileId, string fileHash, string entryPoint, string sentParameters)
        {
            _logger.LogInformation("RunRobotWithoutProjectBinaryAsync Agent = {agentName}", agentName);
            // Same command as RunRobotAsync, but sends a file id and hash in place of the file
            // bytes.
            await _hubContext.Clients.User(agentName).SendAsync("RunRobotWithoutProjectBinary", fileId, fileHash, entryPoint, sentParameters);
        }

        public async Task StopRobotAsync(string agentName)
        {
            _logger.LogInformation("StopRobotAsync Agent = {agentName}", agentName);
            await _hubContext.Clients.User(agentName).SendAsync("StopRobot");
        }

        public async Task<StateModel> GetStateAsync(long agentId)
        {
            var connectionId = _agentHubConnectionService.GetConnection(agentId);

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));

            try
            {
                // A null or empty id means no connection is registered for agentId; the check sits
                // inside the try so it shares the Offline result without calling the agent.
                if (string.IsNullOrEmpty(connectionId))
                {
                    _logger.LogError("Error on fetching agent status: empty connectionId for agent {AgentId}", agentId);
                    return new StateModel(LifeState.Offline);
                }

                var agentState = await _hubContext.Clients.Client(connectionId)
                    .InvokeAsync<StateModel>("GetState", cts.Token);

                return agentState;
            }
            catch (OperationCanceledException ex)
            {
                _logger.LogWarning(ex, "Agent {AgentId} state check timed out", agentId);
                return new StateModel(LifeState.Offline);
            }
            catch (Exception ex)
            {
                // Matched by exact string equality. Such failures are logged at Information level
                // and without the agent id, while all other failures are logged as errors.
                if (ex.Message.Equals("Client didn't provide a result."))
                {
                    _logger.LogInformation(ex, "Error on fetching agent status");
                }
                else
                {
                    _logger.LogError(ex, "Error on fetching agent {AgentId} status", agentId);
                }

                return new StateModel(LifeState.Offline);
            }
        }
    }
}
