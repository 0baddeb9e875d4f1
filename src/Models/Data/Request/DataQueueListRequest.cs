/*
 * Paged data queue list request using the queue list filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Data.Request;

public sealed class DataQueueListRequest : ListRequestBase<DataQueueListFilter>
{
}
