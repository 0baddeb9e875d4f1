/*
 * Carries a stored filter id and its favorite flag, both set only at initialization.
 */
namespace Master.Models.Requests;

public sealed class StoredFiltersUpdateOrderRequest
{
    public int Id { get; init; }

    public bool IsFavorite { get; init; }
}
