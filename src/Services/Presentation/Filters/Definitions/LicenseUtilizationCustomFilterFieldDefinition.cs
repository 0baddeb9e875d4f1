/*
 * Supplies the custom filter fields for the license-utilization list. Each entry pairs a label,
 * looked up through the LicenseUtilizationController localizer, with the field name the filter
 * targets. Some entries also set a filter value type and a FilterElements source for their
 * choices.
 */
using Master.Controllers;

using Microsoft.Extensions.Localization;

using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public class LicenseUtilizationCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<LicenseUtilizationController> _localizer;

    public LicenseUtilizationCustomFilterFieldDefinition(IStringLocalizer<LicenseUtilizationController> localizer)
    {
        _localizer = localizer;
    }

    /// <summary>
    /// The list name comes from the controller's type name at compile time.
    /// "LicenseUtilizationController" minus "Controller" gives "LicenseUtilization", so renaming
    /// the controller changes ListName too.
    /// </summary>
    public string ListName => nameof(LicenseUtilizationController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // A new list is built on every call, so a caller can change the result without affecting
        // later calls. All field names are literal strings, so nothing checks them against a model
        // when compiling.
        return
        [
            new FilterFieldDefinitionModel(_localizer["LicenseUID"], "LicenseUID"),
            new FilterFieldDefinitionModel(_localizer["LicenseName"], "RobotLicense", filterType: FilterValueTypes.DateOrTime2, complexforeignKey: FilterElements.Licenses),
            new FilterFieldDefinitionModel(_localizer["UserID"], "UserID"),
            new FilterFieldDefinitionModel(_localizer["UtilizeStartTime"], "UtilizeStartTime", filterType: FilterValueTypes.DateOrTime),
            new FilterFieldDefinitionModel(_localizer["UtilizeEndTime"], "UtilizeEndTime", filterType: FilterValueTypes.DateOrTime),
            new FilterFieldDefinitionModel(_localizer["LicenseRequester"], "LicenseRequester", filterType: FilterValueTypes.List, complexforeignKey: FilterElements.LicenseRequesters),
            new FilterFieldDefinitionModel(_localizer["WorkDefentionName"], "WorkDefentionName"),
        ];
    }
}
