/*
 * Describes the filter fields for the user-group list, matched by the name of the UserGroups
 * section, since an enum's ToString yields its member name. Labels are looked up through the
 * UserGroupsController localizer each time the list is built.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class UserGroupsCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Controllers.UserGroupsController> _localizer;

    public UserGroupsCustomFilterFieldDefinition(IStringLocalizer<Master.Controllers.UserGroupsController> localizer)
    {
        _localizer = localizer;
    }
    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => EVVIVIO.Master.Common.Enums.Sections.UserGroups.ToString();

    /// <summary>
    /// Builds a new two-item list on every call; IsActiveDirectoryGroup is a Boolean filter and,
    /// unlike Name, passes no filter element.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Name"], "Name", FilterValueTypes.String, FilterElements.UserGroups),
        new FilterFieldDefinitionModel(_localizer["IsActiveDirectoryGroup"], "IsActiveDirectoryGroup", FilterValueTypes.Boolean),
    ];
}
