namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// A lookup entry with a numeric id.
/// </summary>
public class IdTitlePair
{
    public long Id { get; set; }

    public string Title { get; set; }
}
