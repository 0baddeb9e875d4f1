/*
 * Wraps one StoredFilterSetModel sent as an update, set only at initialization.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Requests;

public sealed class StoredFiltersUpdateRequest
{
    public StoredFilterSetModel FilterSet { get; init; }
}
