/*
 * Declares three filter fields for the user group facades list, labelled through the shared
 * resource localizer. They are the name and description as plain fields, plus a Boolean field for
 * the active directory group flag.
 */
using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using Master.Shared;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class UserGroupFacadesCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<SharedResource> _localizer;

    public UserGroupFacadesCustomFilterFieldDefinition(IStringLocalizer<SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Keyed by the Sections.UserGroupFacades member's name as a string.
    /// </summary>
    public string ListName => Sections.UserGroupFacades.ToString();

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Field names come by nameof from UserGroupFacade. The Boolean field names no
        // FilterElements source, unlike the schedulers' active flag.
        return
        [
            new FilterFieldDefinitionModel(_localizer["Name"], nameof(UserGroupFacade.Name)),
            new FilterFieldDefinitionModel(_localizer["Description"], nameof(UserGroupFacade.Description)),
            new FilterFieldDefinitionModel(_localizer["IsActiveDirectoryGroup"], nameof(UserGroupFacade.IsActiveDirectoryGroup), filterType: FilterValueTypes.Boolean)
        ];
    }
}
