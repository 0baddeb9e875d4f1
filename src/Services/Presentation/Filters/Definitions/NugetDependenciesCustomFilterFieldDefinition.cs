/*
 * Lists the filter fields for the NuGet dependency list. There is a plain name field and two
 * multiple-select fields, for authors and tags, each with its own FilterElements source.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Master.Shared;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class NugetDependenciesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public NugetDependenciesCustomFilterFieldDefinition(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// The list name is the Sections.NugetDependencies member's name as a string, so it follows
    /// that enum member rather than a controller.
    /// </summary>
    public string ListName => Sections.NugetDependencies.ToString();

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // AuthorsId and TagsId are taken by nameof from NugetDependencyModel, so renaming those
        // properties updates the field names here.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Name"],nameof(NugetDependencyModel.Name)),
            new FilterFieldDefinitionModel(_localizer["Authors"],nameof(NugetDependencyModel.AuthorsId), filterType: FilterValueTypes.MultipleSelect, complexforeignKey:FilterElements.AvailableNugetAuthors),
            new FilterFieldDefinitionModel(_localizer["Tags"],nameof(NugetDependencyModel.TagsId), filterType: FilterValueTypes.MultipleSelect, complexforeignKey:FilterElements.AvailableNugetTags),
        ];
    }
}
