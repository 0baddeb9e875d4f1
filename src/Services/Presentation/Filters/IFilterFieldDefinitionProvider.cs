/*
 * Resolves filter fields for a list by its name. Fast filters also depend on the given user,
 * whereas custom fields and the full settings model take only the list name.
 */
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters;

public interface IFilterFieldDefinitionProvider
{
    Task<List<FilterElements>> ListFastFilterFields(string listName, IMasterUser user);

    Task<List<FilterFieldDefinitionModel>> ListCustomFilterFields(string listName);

    Task<FilterSettingsViewModel> ListFilterFields(string listName);
}
