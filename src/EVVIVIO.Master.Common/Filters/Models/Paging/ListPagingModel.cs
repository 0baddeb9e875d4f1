namespace EVVIVIO.Master.Common.Filters.Models.Paging;

/// <summary>
/// Paging and sorting of a list request as the table sends them: the page number (from 1), the page
/// size and the sorters. Skip and Take are derived from the page and its size.
/// </summary>
public class ListPagingModel
{
    public int Page { get; set; } = 1;

    public int Size { get; set; }

    public ListSortingModel[] Sorters { get; set; } = [];

    public int Skip => (Math.Max(Page, 1) - 1) * Size;

    public int Take => Size;
}
