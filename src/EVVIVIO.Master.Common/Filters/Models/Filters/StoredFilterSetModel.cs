namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// A filter set a user saved for a list under a name, optionally marked as favourite.
/// </summary>
public class StoredFilterSetModel : ListFilterBase
{
    public long Id { get; set; }

    public string Name { get; set; }

    public bool IsFavorite { get; set; }
}
