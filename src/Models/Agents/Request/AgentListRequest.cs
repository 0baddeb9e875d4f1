/*
 * A list request whose filter is AgentListFilter; every member comes from ListRequestBase.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Agents.Request;

public sealed class AgentListRequest : ListRequestBase<AgentListFilter>;
