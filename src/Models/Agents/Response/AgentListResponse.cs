/*
 * Passes a ListItemsResult of AgentListItem and a page size unchanged to ListResponseBase.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Agents.Response;

public sealed class AgentListResponse(ListItemsResult<AgentListItem> result, int pageSize) : ListResponseBase<AgentListItem>(result, pageSize);
