/*
 * Per-user studio connection state, like RunnerUser but with no IP address and with a settable
 * Version.
 */
using Microsoft.AspNetCore.Http.Connections;

namespace Master.Models.HubModels
{
    public class StudioUser
    {
        public string? UserName { get; set; }
        public bool IsAwaitingReconnection { get; set; }
        public CancellationTokenSource? CancellationTokenSource { get; set; }
        public string? Version { get; set; }
    }
}
