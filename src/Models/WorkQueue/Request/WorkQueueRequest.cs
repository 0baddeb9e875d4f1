/*
 * List request for the work queue, carrying a WorkQueueListFilter through the shared base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.WorkQueue.Request
{
    public sealed class WorkQueueRequest : ListRequestBase<WorkQueueListFilter>
    {
    }
}
