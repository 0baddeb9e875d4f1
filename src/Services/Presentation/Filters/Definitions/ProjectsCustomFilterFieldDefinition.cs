/*
 * Defines four custom filter fields for the projects list, labelled through the ProjectsController
 * localizer. They are name and author, each with a FilterElements source, the active version
 * number, and the access group id with AccessGroups choices.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure;

using Microsoft.Extensions.Localization;

using EFProject = EVVIVIO.Master.Infrastructure.EFProject;
using Master.Controllers;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class ProjectsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<ProjectsController> _localizer;

    public ProjectsCustomFilterFieldDefinition(IStringLocalizer<ProjectsController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// This is an auto-property initializer rather than an expression body. It runs once per
    /// instance and stores "Projects"; the value seen by callers is the same either way.
    /// </summary>
    public string ListName { get; } = nameof(ProjectsController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // "Author" is a literal string, while the other three field names come by nameof from
        // EFProject.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Name"], nameof(EFProject.Name),
                filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.ProjectNameEnabled),
            new FilterFieldDefinitionModel(_localizer["Author"], "Author", filterType: FilterValueTypes.DateOrTime2,
                complexforeignKey: FilterElements.AuthorNameEnabled),
            new FilterFieldDefinitionModel(_localizer["ActualVersion"], nameof(EFProject.ActiveVersionNum)),
            new FilterFieldDefinitionModel(_localizer["AccessGroup"], nameof(EFProject.AccessGroupId),
                filterType: FilterValueTypes.List,
                complexforeignKey: FilterElements.AccessGroups)
        ];
    }
}
