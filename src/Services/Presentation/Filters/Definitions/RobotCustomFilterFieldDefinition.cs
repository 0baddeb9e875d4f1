/*
 * Assembles the filter fields for the robot licenses list by adding seven entries in turn to a new
 * list. The returned order is therefore the order of the Add calls. Labels come from the
 * RobotLicensesController localizer, and most field names are taken by nameof from RobotListItem
 * under the EFRobotLicense alias.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;
using EVVIVIO.Utilities.QLicenseCore;

using Microsoft.Extensions.Localization;

using EFRobotLicense = EVVIVIO.Master.Common.ViewModels.RobotListItem;
using Master.Controllers;

namespace Master.Services.Presentation.Filters.Definitions;

public class RobotCustomFilterFieldDefinition : ICustomFilterFieldDefinition
{
    private readonly IStringLocalizer<RobotLicensesController> _localizer;

    public RobotCustomFilterFieldDefinition(IStringLocalizer<RobotLicensesController> localizer)
    {
        _localizer = localizer;
    }

    public string ListName => nameof(RobotLicensesController).Replace("Controller", "");

    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        var models = new List<FilterFieldDefinitionModel>();
        // The expiration start and end fields use literal names rather than nameof.
        models.Add(new FilterFieldDefinitionModel(_localizer["ExpirationDateStart"],"ExpirationDateStart", filterType: FilterValueTypes.DateOrTime));
        models.Add(new FilterFieldDefinitionModel(_localizer["ExpirationDateEnd"],"ExpirationDateEnd", filterType: FilterValueTypes.DateOrTime));
        models.Add(new FilterFieldDefinitionModel(_localizer["Name"],nameof(EFRobotLicense.Name)));
        // typeof(LicenseStatus) is passed positionally as the third argument. The trailing
        // positional FilterElements.LicenseStatuses compiles after the named filterType only
        // because filterType sits in its own parameter position.
        models.Add(new FilterFieldDefinitionModel(_localizer["LicenseStatus"],nameof(EFRobotLicense.LicenseStatus),typeof(LicenseStatus) ,filterType: FilterValueTypes.MultipleSelect,FilterElements.LicenseStatuses));
      models.Add(new FilterFieldDefinitionModel(_localizer["LicenseType"],nameof(EFRobotLicense.LicenseType), filterType:FilterValueTypes.MultipleSelect, complexforeignKey: FilterElements.LicenseTypes));
        // Every argument after the field name is positional here: the IsFree type, MultipleSelect,
        // then FilterElements.IsFree.
        models.Add(new FilterFieldDefinitionModel(_localizer["IsFree"],nameof(EFRobotLicense.IsFree), typeof(IsFree),FilterValueTypes.MultipleSelect, FilterElements.IsFree));
        models.Add(new FilterFieldDefinitionModel(_localizer["AccessGroup"],nameof(EFRobotLicense.AccessGroup), filterType:FilterValueTypes.DateOrTime2, complexforeignKey: FilterElements.AccessGroups));


        return models;
       
    }
}
