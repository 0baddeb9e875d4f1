/*
 * Sealed list request for dependencies, typed by DependencyListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Tasks.Request;

public sealed class DependencyListRequest : ListRequestBase<DependencyListFilter>
{
}
