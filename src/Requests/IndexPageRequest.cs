using EVVIVIO.Master.Common.Models.Enums;
using Master.Interfaces;
using Master.ViewModels;

namespace Master.Requests;

/// <summary>
/// The page, sorting, search and access-group filter a list page asks for.
/// </summary>
public class IndexPageRequest
{
    public int Page { get; set; } = 1;

    public int PageSize { get; set; } = 20;

    public string SortColumn { get; set; }

    public SortType SortType { get; set; }

    public string SearchTerm { get; set; }

    public long? AccessGroupId { get; set; }

    /// <summary>
    /// The requested page of rows; a sort column that is no property of <typeparamref name="TEntity"/> is dropped.
    /// </summary>
    public IndexPageViewModel<TRow, TFilter> CreateViewModelProcess<TService, TRow, TFilter, TEntity>(TService service, List<TFilter> filters)
        where TService : IIndexPageService<TRow, TFilter>
    {
        Page = Math.Max(Page, 1);
        PageSize = PageSize is > 0 and <= 200 ? PageSize : 20;
        if (SortColumn != null && typeof(TEntity).GetProperty(SortColumn) == null)
        {
            SortColumn = null;
        }

        var result = service.SelectForIndex(this, filters);
        return new IndexPageViewModel<TRow, TFilter> { Request = this, Items = result.Items, Total = result.Total, Filters = filters };
    }
}
