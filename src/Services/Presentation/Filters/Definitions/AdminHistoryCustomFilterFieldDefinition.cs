/*
 * Declares the four custom filter fields for the "AdminHistory" list (name, action time, status
 * and comment), labelled through the admin-history controller's resources.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public class AdminHistoryCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<AdminHistoryController> _localizer;

    public AdminHistoryCustomFilterFieldDefinition(IStringLocalizer<AdminHistoryController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => "AdminHistory";

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // "ActionTime" is a literal rather than a nameof and is the only DateTime filter here;
        // Status draws its choices from the same FilterElements.Status source as the Admin list.
        var customFilters = new List<FilterFieldDefinitionModel>()
        {
            new(_localizer["Name"], nameof(MasterUserInfo.Name), filterType: FilterValueTypes.String),
            new(_localizer["ActionTime"], "ActionTime", filterType: FilterValueTypes.DateTime),
            new(_localizer["Status"], nameof(MasterUserInfo.Status), filterType: FilterValueTypes.List, listFilter: FilterElements.Status),
            new(_localizer["Comment"], nameof(MasterUserInfo.Comment), filterType: FilterValueTypes.String),
        };
        return customFilters;
    }
}
