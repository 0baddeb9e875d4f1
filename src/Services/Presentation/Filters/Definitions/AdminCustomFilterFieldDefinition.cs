/*
 * Describes the custom filter fields for the "Admin" user list. Each entry pairs a localized label
 * with the field it filters and the value type the filter editor expects. List-typed and Boolean
 * entries also name a FilterElements source for their choices. The provider returns this list
 * unchanged when asked for the custom fields of "Admin".
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public class AdminCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AdminController> _localizer;

    public AdminCustomFilterFieldDefinition(IStringLocalizer<AdminController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Must match the list name the provider receives, character for character; a mismatch yields
    /// an empty field list rather than an error.
    /// </summary>
    public string ListName => "Admin";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Fields named by string literals, such as "AD", "EmployeeId" and "DepartmentName", are
        // not checked against MasterUserInfo by the compiler as the nameof entries are, so
        // renaming a property will not flag them.
        var customFilters = new List<FilterFieldDefinitionModel>()
        {
            new(_localizer["Name"], nameof(MasterUserInfo.Name), filterType: FilterValueTypes.String),
            new(_localizer["Roles"], nameof(MasterUserInfo.Roles), filterType: FilterValueTypes.List, listFilter: FilterElements.Role),
            new(_localizer["AccessGroupId"], nameof(MasterUserInfo.UserGroups), filterType: FilterValueTypes.List, listFilter: FilterElements.AccessGroupId),
            new(_localizer["Status"], nameof(MasterUserInfo.Status), filterType: FilterValueTypes.List, listFilter: FilterElements.Status),
            new(_localizer["Email"], nameof(MasterUserInfo.Email), filterType: FilterValueTypes.String),
            new(_localizer["AD"], "AD", filterType: FilterValueTypes.Boolean, listFilter: FilterElements.ADCustomFilterDefaultValue),
            new(_localizer["EmployeeId"], "EmployeeId", filterType: FilterValueTypes.String),
            new(_localizer["EmployeeFullName"], nameof(MasterUserInfo.EmployeeFullName), filterType: FilterValueTypes.String),
            new(_localizer["DepartmentId"], "DepartmentId", filterType: FilterValueTypes.String),
            new(_localizer["DepartmentName"], "DepartmentName", filterType: FilterValueTypes.String),
        };
        return customFilters;
    }
}
