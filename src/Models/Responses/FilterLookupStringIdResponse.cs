using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Responses;

/// <summary>
/// Response model representing a filter lookup result containing text ID pairs.
/// </summary>
public sealed class FilterLookupStringIdResponse
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FilterLookupStringIdResponse"/> class.
    /// </summary>
    /// <param name="items">The list of text ID and title pairs.</param>
    public FilterLookupStringIdResponse(List<TextIdTitlePair> items)
    {
        // Keeps the given list as is, so a null list stays null.
        Items = items;
    }

    /// <summary>
    /// Gets or sets the collection of filter lookup items.
    /// </summary>
    public List<TextIdTitlePair> Items { get; set; }
}
