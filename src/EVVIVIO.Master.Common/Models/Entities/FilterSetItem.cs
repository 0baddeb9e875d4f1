/*
 * Entity for one condition of a filter set: the field it targets, the value type, the filter
 * element and the condition operator, with the value kept as text.
 */
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Common.Models.Enums;

namespace EVVIVIO.Master.Common.Models.Entities;

public class FilterSetItem : IEntity
{
    public long Id { get; set; }
    public long FilterSetId { get; set; }
    public FilterSet FilterSet { get; set; } = null!;
    public string FieldId { get; set; } = null!;
    public FilterValueTypes ValueType { get; set; }
    public FilterElements FilterElement { get; set; }
    public FilterConditions ConditionOperator { get; set; }
    public string? Value { get; set; }
}
