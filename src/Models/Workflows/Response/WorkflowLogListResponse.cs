/*
 * Page of workflow log rows with total count and page size; the base's maintenance-mode slot is
 * fixed at false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Collections.Generic;

namespace Master.Models.Workflows.Response
{
    using Common;

    public sealed class WorkflowLogListResponse : ListResponseBase<WorkflowLogListItem>
    {
        public WorkflowLogListResponse(List<WorkflowLogListItem> items, long totalCount, int pageSize)
            : base(items, totalCount, pageSize, false) { }
    }
}
