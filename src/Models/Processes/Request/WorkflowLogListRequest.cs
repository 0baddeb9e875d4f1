/*
 * List request for workflow logs, carrying a WorkflowLogListFilter through the shared base.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

namespace Master.Models.Processes.Request
{
    using Common;

    public sealed class WorkflowLogListRequest : ListRequestBase<WorkflowLogListFilter>
    {
    }
}
