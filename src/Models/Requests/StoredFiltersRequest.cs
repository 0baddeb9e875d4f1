/*
 * Carries the list name whose stored filters are requested, set only at initialization.
 */
namespace Master.Models.Requests;

public sealed class StoredFiltersRequest
{
    public string ListName { get; init; }
}
