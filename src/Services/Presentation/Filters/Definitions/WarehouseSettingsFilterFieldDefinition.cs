/*
 * Describes the filter fields for the warehouse settings list, matched by the name of the
 * WarehouseSettings section. Its labels come from the shared resource localizer rather than from a
 * controller's localizer.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public class WarehouseSettingsFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<Master.Shared.SharedResource> _localizer;

    public WarehouseSettingsFilterFieldDefinition(IStringLocalizer<Master.Shared.SharedResource> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// Name of the list that this is custom filter field
    /// respond to
    /// </summary>
    public string ListName => Sections.WarehouseSettings.ToString();

    /// <summary>
    /// Returns a new list on each call: Name as a String filter paired with the Warehouses element,
    /// and Type as an Enum filter backed by the WarehouseTypes element.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields() =>
    [
        new FilterFieldDefinitionModel(_localizer["Name"], "Name", FilterValueTypes.String, FilterElements.Warehouses),
        new FilterFieldDefinitionModel(_localizer["Type"], "Type", FilterValueTypes.Enum, FilterElements.WarehouseTypes),
    ];
}
