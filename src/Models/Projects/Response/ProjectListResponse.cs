/*
 * Wraps a ListItemsResult of projects as a paged list response, always passing false as the third
 * base argument.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Projects.Response
{
    public sealed class ProjectListResponse : ListResponseBase<ProjectListItem>
    {
        public ProjectListResponse(ListItemsResult<ProjectListItem> result, int pageSize) :
            base(result, pageSize, false)
        {
        }
    }
}
