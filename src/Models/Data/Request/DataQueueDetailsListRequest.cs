/*
 * Paged request for the detail rows of a data queue.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Data.Request;

public sealed class DataQueueDetailsListRequest : ListRequestBase<DataQueueDetailsListFilter>
{
}
