/*
 * Registers the project versions list with no custom filter fields. It exposes a list name derived
 * from ProjectVersionsController, which evaluates to "ProjectVersions".
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure;

using DevExpress.Blazor;

using Microsoft.Extensions.Localization;

using Master.Controllers;
using EVVIVIO.Master.Common.Models;


namespace Master.Services.Presentation.Filters.Definitions;

public sealed class ProjectVersionsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<ProjectVersionsController> _localizer;

    public ProjectVersionsCustomFilterFieldDefinition(IStringLocalizer<ProjectVersionsController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => nameof(ProjectVersionsController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Returns a fresh empty list rather than null, so callers can enumerate it directly.
        return [];
    }
}
