/*
 * Sealed list request for admin history, typed by AdminHistoryListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Tasks.Request;

public sealed class AdminHistoryListRequest : ListRequestBase<AdminHistoryListFilter>
{
}
