/*
 * Supplies the four filter fields for the dependencies list, labelled through the
 * DependenciesController localizer. ListName comes from the Sections enum rather than a literal,
 * so it reads Dependencies and changes if that enum member is renamed.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions
{
    public sealed class DependenciesCustomFilterFieldDefinition(IStringLocalizer<DependenciesController> localizer)
        : ICustomFilterFieldDefinition
    {
        public string ListName => Sections.Dependencies.ToString();

        public List<FilterFieldDefinitionModel> GetCustomFilterFields()
        {
            // Authors and Tags filter on the AuthorsId and TagsId fields as text arrays. No entry
            // passes a type, and each entry passes a FilterElements value.
            var model = new List<FilterFieldDefinitionModel>
                {
                    new(localizer["Name"], "Name", null, FilterValueTypes.Text, FilterElements.SortListTextDependenciesName),
                    new(localizer["FileType"], "FileType", null, FilterValueTypes.Period, FilterElements.SortListSelectDependenciesFileType),
                    new(localizer["Authors"], "AuthorsId", null, FilterValueTypes.TextArray, FilterElements.SortListSelectDependenciesAuthors),
                    new(localizer["Tags"], "TagsId", null, FilterValueTypes.TextArray, FilterElements.SortListSelectDependenciesTags),
                };

            return model;
        }
    }
}
