/*
 * Unsealed page of RobotListItem rows with total count and page size; the caller's
 * isMaintenanceModeActivated flag goes through to the base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.Tasks.Response;

public class RobotListResponse : ListResponseBase<RobotListItem>
{
    public RobotListResponse(List<RobotListItem> items, long totalCount, int pageSize, bool isMaintenanceModeActivated) 
        : base(items, totalCount, pageSize, isMaintenanceModeActivated)
    {
    }
}
