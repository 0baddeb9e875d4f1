/*
 * Entity for a saved list filter: list name, favourite flag, search term, controller name, and its
 * typed filter items and fast items.
 */
using EVVIVIO.Master.Common.Models.Interfaces;

namespace EVVIVIO.Master.Common.Models.Entities;

public class FilterSet : IEntity
{
    public long Id { get; set; }
    public string ListName { get; set; } = null!;
    public string Name { get; set; } = null!;
    /// <summary>
    /// UserId is a nullable string here, while the user links in UserGroupUser and UserSettings use
    /// Guid.
    /// </summary>
    public string? UserId { get; set; }
    public bool IsFavorite { get; set; }
    public string? SearchTerm { get; set; }
    public ICollection<FilterSetItem> FilterSetItems { get; set; } = new List<FilterSetItem>();
    public ICollection<FilterSetFastItem> FilterSetFastItems { get; set; } = new List<FilterSetFastItem>();
    public string? ControllerName { get; set; }
}
