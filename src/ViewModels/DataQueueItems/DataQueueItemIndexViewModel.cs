using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.ViewModels.DataQueueItems
{
    /// <summary>
    /// Item list for one queue, plus flags that switch off clone and cancel actions and the queue's
    /// summary counts.
    /// </summary>
    public class DataQueueItemIndexViewModel : IndexViewModel<DataQueueItem>
    {
        /// <summary>
        /// Určuje, jestli bude vypnutá možnost klonování položky fronty.
        /// </summary>
        public bool IsDisabledCloneButton { get; set; }

        /// <summary>
        /// Disable cancel button
        /// </summary>
        public bool IsDisabledCancelButton { get; set; }

        /// <summary>
        /// Summary statictics for current data queue
        /// </summary>
        public DataQueueSummaryStatistics Statistics { get; set; }
    }
}
