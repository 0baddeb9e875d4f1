/*
 * List request for workflows, carrying a WorkflowListFilter through the shared base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

namespace Master.Models.Processes.Request
{
    public sealed class WorkflowListRequest : ListRequestBase<WorkflowListFilter>
    {
    }
}
