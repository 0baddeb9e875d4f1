/*
 * Saves a log line sent by an agent against the task that agent is currently running. It follows a
 * chain: the agent by name, its ConnectedAgents row, that row's RunningTaskId, the task, and the
 * task's InProgress history entry. If any link in the chain is missing, it writes a console
 * message and drops the log line without saving anything.
 */
using System;

using System.Linq;
using Master.Hubs;
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using Master.ViewModels;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace Master.Services
{
    public class LogsService
    {
        private readonly RobotizationDbContextBase _db;
        private readonly IHubContext<DataEventHub> _databaseHubContext;

        public LogsService(
            DbContextInstance dbContextInstanse,
            IHubContext<DataEventHub> databaseHubContext
            )
        {
            _db = dbContextInstanse.GetRobotizationDbContext();
            _databaseHubContext = databaseHubContext;
        }


        /// <summary>
        /// The name must match both an Agents row and a ConnectedAgents row; either lookup failing
        /// ends the call.
        /// </summary>
        public async Task WriteLog(string agentName, string logDate, string logLevel, string logMessage)
        {
            var agent = await _db.Agents.FirstOrDefaultAsync(x => x.Name == agentName);

            if (agent == null)
            {
                Console.WriteLine(DateTime.UtcNow.ToLongTimeString() + " WriteLog -> Agent not found.");
                return;
            }

            var connectedAgent = await _db.ConnectedAgents.FirstOrDefaultAsync(f => f.Name == agentName);

            if (connectedAgent == null)
            {
                Console.WriteLine(DateTime.UtcNow.ToLongTimeString() + " WriteLog -> ConnectedAgent not found.");
                return;
            }

            if (!connectedAgent.RunningTaskId.HasValue)
            {
                Console.WriteLine(DateTime.UtcNow.ToLongTimeString() + " WriteLog -> RunningTaskId not set.");
                return;
            }

            var taskId = connectedAgent.RunningTaskId.Value;
            var task = await _db.Tasks.FindAsync(taskId);

            if (task == null)
            {
                Console.WriteLine(DateTime.UtcNow.ToLongTimeString() + " WriteLog -> Task not found.");
                return;
            }

            // If several InProgress history rows exist for the task, FirstOrDefault attaches the
            // log to just one of them.
            var taskHistory = await _db.TasksHistory.FirstOrDefaultAsync(x => x.TaskID == task.Id && x.Status == Status.InProgress);
            if (taskHistory == null)
            {
                Console.WriteLine(DateTime.UtcNow.ToLongTimeString() + " WriteLog -> TaskHistory not found.");
                return;
            }

            // DateTime.Parse uses the current culture and throws on an unreadable date. A Kind of
            // Unspecified is treated as local time by ToUniversalTime. These exceptions, like
            // those from the level parse, propagate to the caller instead of being logged to the
            // console.
            var logEntry = new Logs
            {
                TaskID = task.Id,
                ProjectID = task.ProjectID,
                AgentID = agent.Id,
                TaskHistoryID = taskHistory.Id,
                Time = DateTime.Parse(logDate).ToUniversalTime(),
                Level = GetLogLevelFromString(logLevel),
                Message = logMessage
            };

            await _db.AddAsync(logEntry);
            await _db.SaveChangesAsync();
        }

        internal Models.LogLevel GetLogLevelFromString(string level)
        {
            // Enum.Parse is case-sensitive here, so the name must match a member exactly. A
            // numeric string is also accepted as the matching underlying value.
            return (Models.LogLevel)Enum.Parse(typeof(Models.LogLevel), level);
        }
    }
}
