/*
 * Sealed list request for project templates, typed by ProjectTemplateListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.ProjectTemplates.Request;

public sealed class ProjectTemplateListRequest : ListRequestBase<ProjectTemplateListFilter>
{
}
