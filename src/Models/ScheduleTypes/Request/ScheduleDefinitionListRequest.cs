/*
 * Sealed list request for schedule definitions, typed by ScheduleDefinitionListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.ScheduleTypes.Request;

public sealed class ScheduleDefinitionListRequest : ListRequestBase<ScheduleDefinitionListFilter>
{
}
