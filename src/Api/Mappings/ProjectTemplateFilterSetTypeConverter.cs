/*
 * Turns a project template list request into a list filter named "ProjectTemplates": the search
 * term passes through unchanged, and an access group id, when present, becomes one custom filter
 * that tests for an equal Guid.
 */
using AutoMapper;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

namespace Master.Api.Mappings;

public class ProjectTemplateFilterSetTypeConverter : ITypeConverter<ProjectTemplateListRequest,
    ProjectTemplateListFilter>
{
    public ProjectTemplateListFilter Convert(ProjectTemplateListRequest source, ProjectTemplateListFilter destination,
        ResolutionContext context)
    {
        // No fast filters come from this request, but an empty list is still passed so FastFilters
        // is set.
        var fastFilterItems = new List<FastFilterItem>();
        var customFilterItems = new List<CustomFilterItem>();

        // With a null AccessGroupId the custom filter list stays empty. Otherwise FieldId is the
        // literal "AccessGroupId" and Value is the id's string form.
        if (source.AccessGroupId is not null)
            customFilterItems.Add(new CustomFilterItem
            {
                FieldId = nameof(source.AccessGroupId),
                ValueType = FilterValueTypes.Guid,
                FilterElement = FilterElements.IsEqualTo,
                Value = source.AccessGroupId.ToString()
            });

        return new ProjectTemplateListFilter
        {
            ListName = "ProjectTemplates",
            SearchTerm = source.SearchTerm,
            FastFilters = fastFilterItems,
            CustomFilters = customFilterItems,
        };
    }
}
