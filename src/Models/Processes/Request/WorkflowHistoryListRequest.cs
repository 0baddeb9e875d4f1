/*
 * Request model for paging and filtering workflow history lists by WorkflowHistoryListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters.Workflows;

namespace Master.Models.Processes.Request
{
    public sealed class WorkflowHistoryListRequest : ListRequestBase<WorkflowHistoryListFilter>
    {
    }
}
