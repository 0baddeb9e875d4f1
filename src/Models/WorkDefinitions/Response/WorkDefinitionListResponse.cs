using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.WorkDefinitions.Response;

/// <summary>
/// Represents a list response containing work definitions, including data and pagination settings.
/// </summary>
public sealed class WorkDefinitionListResponse(
    ListItemsResult<WorkDefinitionUiListItem> result,
    int pageSize,
    bool isMaintenanceModeActivated
) : ListResponseBase<WorkDefinitionUiListItem>(result, pageSize, isMaintenanceModeActivated);
