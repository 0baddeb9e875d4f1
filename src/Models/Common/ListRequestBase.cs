/*
 * Base for paged list requests, adding an optional typed filter set and a base entity id to the
 * inherited paging fields.
 */
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;

namespace Master.Models.Common;

public abstract class ListRequestBase<TFilter> : ListPagingModel
    where TFilter : ListFilterBase
{
    public TFilter? FiltersSet { get; set; }

    public int BaseEntityId { get; set; }
}
