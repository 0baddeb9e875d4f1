using EVVIVIO.Master.Common.ViewModels.Lists;
using Master.Requests;

namespace Master.Interfaces;

/// <summary>
/// The rows of a list page.
/// </summary>
public interface IIndexPageService<TRow, TFilter>
{
    /// <summary>
    /// The page of rows the current user may see, narrowed to the request's filter where it is one of <paramref name="filters"/>.
    /// </summary>
    ListItemsResult<TRow> SelectForIndex(IndexPageRequest request, IReadOnlyList<TFilter> filters);
}
