/*
 * Passes a ListItemsResult of AgentFacadeListItem and a page size unchanged to ListResponseBase.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Agents.Response;

public sealed class AgentFacadeListResponse(ListItemsResult<AgentFacadeListItem> result, int pageSize) : ListResponseBase<AgentFacadeListItem>(result, pageSize);
