/*
 * Supplies the filter fields for the list whose key is "Audit". ListName returns that key, and
 * GetCustomFilterFields returns eleven field descriptions. Each description pairs a label read
 * through the AuditController localizer with a fixed field name, an optional type and a
 * FilterValueTypes value. The first seven entries also carry a FilterElements value.
 */
using Master.Controllers;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Services.Presentation.Filters.Definitions;

public sealed class AuditCustomFilterFieldDefinition(IStringLocalizer<AuditController> localizer)
    : ICustomFilterFieldDefinition
{
    /// <summary>
    /// Fixed string key for this definition, unlike the dependency definitions, which derive their
    /// keys from the Sections enum.
    /// </summary>
    public string ListName => "Audit";

    /// <summary>
    /// Builds a new list on each call, so a caller can change the list freely. Labels are looked up
    /// at call time, so they follow the current UI culture.
    /// </summary>
    public List<FilterFieldDefinitionModel> GetCustomFilterFields()
    {
        // Label keys and field names mostly match, but the Sections label goes with the Section
        // field. Only ActionTime passes a type, typeof(Period).
        var fields = new List<FilterFieldDefinitionModel>()
        {
            new(localizer["Id"], "Id", null, FilterValueTypes.NumberType, FilterElements.WorkAuditRecordTextFilterId),
            new(localizer["User"], "User", null, FilterValueTypes.TextArray, FilterElements.WorkAuditRecordSelectUser),
            new(localizer["DomainUserName"], "DomainUserName", null, FilterValueTypes.Text, FilterElements.WorkAuditRecordTextDomainUserName),
            new(localizer["NameOfDomain"], "NameOfDomain", null, FilterValueTypes.Text, FilterElements.WorkAuditRecordTextDomainName),
            new(localizer["ActionTime"], "ActionTime", typeof(Period), FilterValueTypes.Period, FilterElements.SortRecordDatePeriod),
            new(localizer["Action"], "Action", null, FilterValueTypes.TextArray, FilterElements.SortDataListSelectAction),
            new(localizer["Sections"], "Section", null, FilterValueTypes.TextArray, FilterElements.SortReportSelectSection),
            new(localizer["ChangedObject"], "ChangedObject", null, FilterValueTypes.Text),
            new(localizer["ChangedObjectName"], "ChangedObjectName", null, FilterValueTypes.Text),
            new(localizer["UserIpAddress"], "UserIpAddress", null, FilterValueTypes.Text),
            new(localizer["Comment"], "Comment", null, FilterValueTypes.Text)
        };
        return fields;
    }
}
