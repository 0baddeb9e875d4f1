/*
 * Holds lookup results as IdTitlePair items; the constructor keeps the caller's list reference
 * rather than copying it.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Responses;

public sealed class FilterLookupResponse
{
    public FilterLookupResponse(List<IdTitlePair> items)
    {
        Items = items;
    }

    public List<IdTitlePair> Items { get; set; }
}
