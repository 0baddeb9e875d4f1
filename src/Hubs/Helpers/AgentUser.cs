using System.Collections.Generic;
using System.Threading;

namespace Master.Hubs.Helpers
{
    public class AgentUser
    {
        public string Name { get; set; }
        /// <summary>
        /// Обозначает доступность агента для получения заданий
        /// </summary>
        /// <value>true, если агент занят и не может выполнить новое задание.</value>
        public bool IsBusy { get; set; }

        public string ClientVersion { get; set; }
        
        public int? RunningTaskId { get; set; }

        public int? TaskHistoryId { get; set; }

        public int? TaskQueueItemId { get; set; }
        
        /// <summary>
        /// Free-form key/value details reported by the agent.
        /// </summary>
        public Dictionary<string, string> AgentInfo { get; set; }
        
        /// <summary>
        /// Set while the agent's connection has dropped and it may still reconnect.
        /// </summary>
        public bool IsAwaitingReconnection { get; set; }

        /// <summary>
        /// Cancelling this source presumably ends the wait for reconnection.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }
}
