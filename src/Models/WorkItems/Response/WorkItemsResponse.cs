/*
 * Page of work items with total count and page size. The base's fourth slot, which
 * WorkflowListResponse fills with its maintenance-mode flag, is always false here.
 */
using System.Collections.Generic;
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.WorkItems.Response
{
    public sealed class WorkItemsResponse : ListResponseBase<WorkItemListItem>
    {
        public WorkItemsResponse(List<WorkItemListItem> items, long totalCount, int pageSize)
            : base(items, totalCount, pageSize, false) { }
    }
}
