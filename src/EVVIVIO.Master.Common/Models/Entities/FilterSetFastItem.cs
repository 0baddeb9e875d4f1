/*
 * Entity for a plain name-value pair saved with a filter set, beside the typed FilterSetItem
 * conditions.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class FilterSetFastItem : IEntity
{
    public long Id { get; set; }
    public long FilterSetId { get; set; }
    public FilterSet FilterSet { get; set; } = null!;
    public string? Name { get; set; }
    public string? Value { get; set; }
}
