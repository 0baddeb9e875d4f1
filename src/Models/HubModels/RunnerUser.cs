/*
 * Per-user runner connection state. UserIpAddress and Version are init-only and fixed after
 * creation, while the other properties stay mutable.
 */
using Microsoft.AspNetCore.Http.Connections;

namespace Master.Models.HubModels
{
    public class RunnerUser
    {
        public string? UserName { get; set; }
        public bool IsAwaitingReconnection { get; set; }
        public CancellationTokenSource? CancellationTokenSource { get; set; }
        public string? UserIpAddress { get; init; }
        public string? Version { get; init; }
    }
}
