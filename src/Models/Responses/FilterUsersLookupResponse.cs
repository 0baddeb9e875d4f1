using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Responses;

/// <summary>
/// Response model representing a filter lookup result containing user text ID pairs.
/// </summary>
public sealed class FilterUsersLookupResponse
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FilterUsersLookupResponse"/> class.
    /// </summary>
    /// <param name="items">The list of user text ID and title pairs.</param>
    public FilterUsersLookupResponse(List<TextIdTitlePair> items)
    {
        // Keeps the given list as is, so a null list stays null.
        Items = items;
    }

    /// <summary>
    /// Gets or sets the collection of filter user lookup items.
    /// </summary>
    public List<TextIdTitlePair> Items { get; set; }
}
