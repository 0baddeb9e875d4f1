/*
 * Holds a studio user's name, an awaited-reconnection flag and a cancellation source.
 */
using System.Threading;

namespace Master.Hubs.Helpers
{
    public class StudioUser
    {
        public string UserName { get; set; }
        public bool IsAwaitingReconnection { get; set; }
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
