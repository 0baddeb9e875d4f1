/*
 * A list request whose filter is AgentFacadeListFilter; every member comes from ListRequestBase.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Agents.Request;

public sealed class AgentFacadeListRequest : ListRequestBase<AgentFacadeListFilter>;
