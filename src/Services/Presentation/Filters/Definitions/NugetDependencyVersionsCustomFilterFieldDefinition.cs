/*
 * Provides the single custom filter field for the NuGet dependency versions list. It is a
 * date-or-time field on the CreatedOn property of EFNugetDependencyVersion.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Master.Infrastructure;
using Master.Shared;

namespace Master.Services.Presentation.Filters.Definitions;

public  class NugetDependencyVersionsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public NugetDependencyVersionsCustomFilterFieldDefinition(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Keyed by the Sections.NugetDependencyVersions member's name, the same way the NuGet
    /// dependency list is keyed.
    /// </summary>
    public string ListName => Sections.NugetDependencyVersions.ToString();

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        return
        [
            new FilterFieldDefinitionModel(_localizer["CreatedOn"], nameof(EFNugetDependencyVersion.CreatedOn),
                filterType: FilterValueTypes.DateOrTime),
        ];
    }
}
