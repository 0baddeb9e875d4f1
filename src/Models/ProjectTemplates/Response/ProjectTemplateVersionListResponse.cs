/*
 * Builds a project template version page straight from a ListItemsResult plus page size, always
 * passing false as the base's last flag.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.ProjectTemplates.Response;

public sealed class ProjectTemplateVersionListResponse : ListResponseBase<ProjectTemplateVersionListItem>
{
    public ProjectTemplateVersionListResponse(ListItemsResult<ProjectTemplateVersionListItem> result, int pageSize) : base(result, pageSize, false)
    { 
    }
}
