/*
 * Page of workflow history rows with total count and page size; the base's maintenance-mode slot
 * is fixed at false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Collections.Generic;

namespace Master.Models.Workflows.Response
{
    public sealed class WorkflowHistoryListResponse : ListResponseBase<WorkflowHistoryListItem>
    {
        public WorkflowHistoryListResponse(List<WorkflowHistoryListItem> items, long totalCount, int pageSize)
            : base(items, totalCount, pageSize, false) { }
    }
}
