/*
 * Builds five filter fields for the project templates list, labelled through the
 * ProjectTemplatesController localizer. Name, access group and template type each name a
 * FilterElements source for their choices. Author and actual version carry only a label and a
 * field name.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure;

using Microsoft.Extensions.Localization;

using EFProjectTemplate = EVVIVIO.Master.Infrastructure.EFProjectTemplate;
using Master.Controllers;


namespace Master.Services.Presentation.Filters.Definitions;

public class ProjectTemplateCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<ProjectTemplatesController> _localizer;

    public ProjectTemplateCustomFilterFieldDefinition(IStringLocalizer<ProjectTemplatesController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// nameof yields "ProjectTemplatesController", and removing "Controller" leaves
    /// "ProjectTemplates".
    /// </summary>
    public string ListName => nameof(ProjectTemplatesController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // "AuthorName" is a literal, while the other field names come by nameof from
        // EFProjectTemplate. That means only the author field is not checked against the entity at
        // compile time.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Name"], nameof(EFProjectTemplate.Name),
                filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.ProjectTemplateNameEnabled),
            new FilterFieldDefinitionModel(_localizer["Author"], "AuthorName"),
            new FilterFieldDefinitionModel(_localizer["ActualVersion"], nameof(EFProjectTemplate.ActiveVersionNum)),
            new FilterFieldDefinitionModel(_localizer["AccessGroup"], nameof(EFProjectTemplate.AccessGroupId),
                filterType: FilterValueTypes.List,
                complexforeignKey: FilterElements.AccessGroups),
            new FilterFieldDefinitionModel(_localizer["TemplateType"], nameof(EFProjectTemplate.ProjectTemplateType),
                filterType: FilterValueTypes.MultipleSelect,
                complexforeignKey: FilterElements.ProjectTemplateType),
        ];
    }
}
