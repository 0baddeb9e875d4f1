/*
 * Sealed list request for schedulers, typed by SchedulerListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Schedulers.Request;

public sealed class SchedulerListRequest : ListRequestBase<SchedulerListFilter>
{
}
