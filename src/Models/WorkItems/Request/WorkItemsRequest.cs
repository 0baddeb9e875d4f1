/*
 * List request for work items, carrying a WorkItemFilter through the shared base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.WorkItems.Request
{
    public class WorkItemsRequest : ListRequestBase<WorkItemFilter>
    {
    }
}
