using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Responses;

/// <summary>
/// Response model representing a list of stored filter sets.
/// </summary>
public sealed class StoredFilterSetListResponse
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StoredFilterSetListResponse"/> class.
    /// </summary>
    /// <param name="items">The list of stored filter sets.</param>
    public StoredFilterSetListResponse(List<StoredFilterSetModel> items)
    {
        // Keeps the given list as is, so a null list stays null.
        Items = items;
    }

    /// <summary>
    /// Gets or sets the collection of stored filter sets.
    /// </summary>
    public List<StoredFilterSetModel> Items { get; set; }
}
