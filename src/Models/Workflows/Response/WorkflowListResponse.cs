/*
 * Page of workflows with total count and page size. Unlike the other list responses, it passes a
 * maintenance-mode flag from the caller through to ListResponseBase instead of false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;
using System.Collections.Generic;

namespace Master.Models.Workflows.Response
{
    public sealed class WorkflowListResponse : ListResponseBase<WorkflowListItem>
    {
        public WorkflowListResponse(
            List<WorkflowListItem> items,
            long totalCount,
            int pageSize,
            bool isMaintenanceModeActivated)
            : base(
                items,
                totalCount,
                pageSize,
                isMaintenanceModeActivated) { }
    }
}
