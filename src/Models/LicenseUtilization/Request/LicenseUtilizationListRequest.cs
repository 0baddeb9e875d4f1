/*
 * List request for license utilization, typed with its own filter through the shared request base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.LicenseUtilization.Request;

public sealed class LicenseUtilizationListRequest : ListRequestBase<LicenseUtilizationListFilter>
{
}
