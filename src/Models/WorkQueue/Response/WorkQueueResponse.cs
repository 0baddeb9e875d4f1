/*
 * Work queue page built from a ListItemsResult plus page size, with the base's maintenance-mode
 * slot fixed at false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.WorkQueue.Response
{
    public class WorkQueueResponse : ListResponseBase<WorkQueueListItem>
    {
        public WorkQueueResponse(ListItemsResult<WorkQueueListItem> result, int pageSize)
            : base(result, pageSize, false) { }
    }
}
