/*
 * Builds a work item log page from a ListItemsResult plus page size, always passing false as the
 * last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Tasks.Response;

public class WorkItemLogListResponse : ListResponseBase<WorkItemLogListItem>
{
    public WorkItemLogListResponse(ListItemsResult<WorkItemLogListItem> result, int pageSize) : base(result, pageSize, false)
    { 
    }
}
