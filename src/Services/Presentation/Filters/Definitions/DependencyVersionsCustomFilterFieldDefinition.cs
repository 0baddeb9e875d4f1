/*
 * Supplies two filter fields, license and authors, for the list named by
 * Sections.DependencyVersions, labelled through the DependencyVersionsController localizer.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions
{
    public sealed class DependencyVersionsCustomFilterFieldDefinition(
        IStringLocalizer<DependencyVersionsController> localizer) : ICustomFilterFieldDefinition
    {
        public string ListName => Sections.DependencyVersions.ToString();

        public List<FilterFieldDefinitionModel> GetCustomFilterFields()
        {
            // The authors entry reuses the AuthorsId field name and the
            // SortListSelectDependenciesAuthors element from the dependencies definition, so both
            // lists offer the same authors filter.
            var model = new List<FilterFieldDefinitionModel>
                {
                    new(localizer["License"], "License", null, FilterValueTypes.Period, FilterElements.SortListSelectDependencyVersionsLicense),
                    new(localizer["Authors"], "AuthorsId", null, FilterValueTypes.TextArray, FilterElements.SortListSelectDependenciesAuthors),
                };

            return model;
        }
    }
}
