/*
 * Carries the search text of a filter lookup request, set only at initialization.
 */
namespace Master.Models.Requests;

public sealed class FilterLookupRequest
{
    public string SearchTerm { get; init; }
}
