/*
 * Lets authorized SignalR clients join fixed groups by topic name, so that messages sent to a
 * group reach them. Each accepted topic maps to exactly one group name, and a connection can join
 * several groups by calling Subscribe more than once.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Master.Hubs;

[Authorize]
public class DataEventHub : Hub
{
    #region SignalR hub methods

    public async Task Subscribe(string groupName)
    {
        if (string.IsNullOrEmpty(groupName))
        {
            return;
        }
        
        // The topic is lowercased before matching, so "Agents" and "AGENTS" both join
        // AgentStatusObservers. Null, empty and unknown topics return without joining any group
        // and without reporting an error to the caller.
        switch (groupName.ToLower())
        {
            case "workdefinitions":
                await Groups.AddToGroupAsync(Context.ConnectionId, "WorkItemObservers");
                break;
            case "agents":
                await Groups.AddToGroupAsync(Context.ConnectionId, "AgentStatusObservers");
                break;
            case "hosts":
                await Groups.AddToGroupAsync(Context.ConnectionId, "HostStatusObservers");
                break;
            case "processes":
                await Groups.AddToGroupAsync(Context.ConnectionId, "ExecutingBlockObservers");
                break;
            case "schedulers":
                await Groups.AddToGroupAsync(Context.ConnectionId, "SchedulersObservers");
                break;
            case "dataqueues":
                await Groups.AddToGroupAsync(Context.ConnectionId, "DataQueuesObservers");
                break;
            case "workqueues":
                await Groups.AddToGroupAsync(Context.ConnectionId, "WorkQueuesObservers");
                break;
            default:
                return;
        }
    }

    #endregion
}
