/*
 * Holds one work definition parameter and resolves which selectable parameter it points at, using
 * a list of choices and a lookup of hydrated data. ToHydrated sets Data, which DataTypeLabel then
 * reads to show the value.
 */
using System.ComponentModel;
using Master.Services.Htmx;
using Master.ViewModels.Data;
using Master.ViewModels.Utils;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ViewModels.WorkDefinitions;

public record WorkDefinitionParamViewModel
{
    [Browsable(false)]
    public long Id { get; set; }

    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Type { get; set; }
    public DataType DataType { get; set; }

    [Browsable(false)] public long? RpaParameterId { get; set; }
    public string? ParameterValue { get; set; }
    /// <summary>
    /// Outside code can assign Data, but only this record's members can read it.
    /// </summary>
    public DataViewModel2? Data { private get; set; }

    public WorkDefinitionParamViewModel ToHydrated(List<AccessGroupSelectListItem> availableParams,
                                                   Dictionary<long, HtmxRpaParameterHydratedDto> hydratedData)
    {
        // Only a Type that is null or "data" is resolved; any other Type is returned unchanged.
        if (this?.Type is not null and not "data")
        {
            return this;
        }

        // With no parameter chosen, the first available one is written to this instance itself,
        // not to a copy; long.Parse throws if its Value is not a whole number.
        if (this?.RpaParameterId == null && availableParams.Count > 0)
        {
            RpaParameterId = long.Parse(availableParams[0].Value);
            ParameterValue = availableParams[0].Text;
        }

        // Example: with Values "5" and "7", RpaParameterId 7 matches, and if hydratedData holds
        // key 7 a copy with Data built from that entry is returned.
        if (availableParams.Select(a => a.Value)
            .Any(v => string.Equals(v, $"{RpaParameterId}", StringComparison.InvariantCultureIgnoreCase)))
        {
            if (RpaParameterId is not null)
            {
                var isFound = hydratedData.TryGetValue(RpaParameterId.Value, out var data);
                if (isFound && data is not null)
                {
                    return this with
                    {
                        Data = new DataViewModel2
                        {
                            Id = data.Id,
                            Key = data.Key,
                            Description = data.Description,
                            Type = data.Type,
                            Value = data.Value
                        }
                    };
                }
            }
        }

        // An id that is absent from the list or from hydratedData, such as 9 in that example,
        // clears both id and value in the returned copy.
        return this with { RpaParameterId = null, ParameterValue = null };
    }

    public string DataTypeLabel
    {
        get
        {
            var result = "Null";

            if (string.IsNullOrEmpty(Type) || Type == "data")
            {
                if (Data != null)
                {
                    // Password and Credential values are masked, giving for example "******" then
                    // a tab and (Password).
                    var value = Data.Type is DataType.Password or DataType.Credential
                                    ? "******"
                                    : Data.Value;
                    result = $"\"{value}\"\t({Data.Type})";
                }
            }

            // Any Type other than empty, "data" or "custom" keeps the "Null" label.
            if (Type == "custom")
            {
                result = "Text";
            }

            return result;
        }
    }
}
