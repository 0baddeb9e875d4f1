using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Responses;

/// <summary>
/// Response model representing a single stored filter set.
/// </summary>
public sealed class StoredFilterSetResponse
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StoredFilterSetResponse"/> class.
    /// </summary>
    /// <param name="filterSet">The stored filter set.</param>
    public StoredFilterSetResponse(StoredFilterSetModel filterSet)
    {
        // Keeps the given set as is, so null stays null.
        FilterSet = filterSet;
    }

    /// <summary>
    /// Gets or sets the stored filter set.
    /// </summary>
    public StoredFilterSetModel FilterSet { get; set; }
}
