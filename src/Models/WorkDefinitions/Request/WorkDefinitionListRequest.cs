using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.WorkDefinitions.Request;

/// <summary>
/// Represents a request for retrieving work definitions, encapsulating optional filters.
/// </summary>
public sealed class WorkDefinitionListRequest : ListRequestBase<WorkDefinitionUiListFilter>
{
}
