namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// One page of list rows and the number of rows that match the filter in total.
/// </summary>
public class ListItemsResult<T>
{
    public List<T> Items { get; init; } = [];

    public long Total { get; init; }
}
