/*
 * Wraps a ListItemsResult of project versions as a paged list response, always passing false as
 * the third base argument.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Projects.Response
{
    public sealed class ProjectVersionListResponse : ListResponseBase<ProjectVersionListItem>
    {
        public ProjectVersionListResponse(ListItemsResult<ProjectVersionListItem> result, int pageSize) : 
            base(result, pageSize, false)
        {
        }
    }
}
