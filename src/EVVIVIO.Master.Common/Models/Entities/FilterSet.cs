using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class FilterSet : IEntity
{
    public long Id { get; set; }
    public string ListName { get; set; } = null!;
    public ICollection<FilterSetItem> FilterSetItems { get; set; } = new List<FilterSetItem>();
    public ICollection<FilterSetFastItem> FilterSetFastItems { get; set; } = new List<FilterSetFastItem>();
    public string? ControllerName { get; set; }
}
