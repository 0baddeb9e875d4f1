using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// One custom filter condition: the field it applies to, how the value is read, the element that
/// supplied it, the comparison and the value.
/// </summary>
public class CustomFilterItem
{
    public string FieldId { get; set; }

    public FilterValueTypes ValueType { get; set; }

    public FilterElements FilterElement { get; set; }

    public FilterConditions ConditionOperator { get; set; }

    public string Value { get; set; }
}
