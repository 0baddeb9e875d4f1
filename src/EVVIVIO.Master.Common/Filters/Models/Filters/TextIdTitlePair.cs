namespace EVVIVIO.Master.Common.Filters.Models.Filters;

/// <summary>
/// A lookup entry with a text id.
/// </summary>
public class TextIdTitlePair
{
    public string Id { get; set; }

    public string Title { get; set; }
}
