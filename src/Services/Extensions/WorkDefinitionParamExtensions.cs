/*
 * Helpers for work definition parameters: they collect the referenced RpaParameter ids, turn
 * parameter DTOs into dropdown items, and create a placeholder parameter.
 */
using System.Collections.Generic;
using System.Linq;
using EVVIVIO.Master.Common.Models.Enums;
using Master.Services.Htmx;
using Master.ViewModels.Utils;
using Master.ViewModels.WorkDefinitions;

namespace Master.Services.Extensions;

public static class WorkDefinitionParamExtensions
{
    public static List<long> GetRpaParameterIds(this IEnumerable<WorkDefinitionParamViewModel> parameters)
    {
        // Keeps parameters that have an RpaParameterId and whose Type is null or exactly "data".
        // "custom" or differently cased values are skipped, and duplicate ids are kept.
        return parameters
            .Where(p => p is { RpaParameterId: not null, Type: null or "data" })
            .Select(p => p.RpaParameterId!.Value)
            .ToList();
    }
    
    public static List<AccessGroupSelectListItem> ToDropdownValues(
        this IEnumerable<HtmxRpaParameterDto> parameters)
    {
        return parameters.Select(p =>
            new AccessGroupSelectListItem
            {
                Value = p.Id.ToString(),
                Text = p.Key,
                AccessGroups = p.AccessGroupId?.ToString()
            })
        .ToList();
    }
    
    /// <summary>
    /// Type "custom" keeps this placeholder out of GetRpaParameterIds.
    /// </summary>
    public static WorkDefinitionParamViewModel CreateEmpty() => new ()
    {
        Name = "Name",
        DataType = DataType.String,
        Type = "custom",
        ParameterValue = "Value"
    };
}
