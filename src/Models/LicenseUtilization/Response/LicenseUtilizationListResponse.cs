/*
 * Holds one page of license utilization items with the total count and page size, always passing a
 * fixed false as the base's last argument.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.Models.LicenseUtilization.Response
{
    public class LicenseUtilizationListResponse : ListResponseBase<LicenseUtilizationListItem>
    {
        public LicenseUtilizationListResponse(List<LicenseUtilizationListItem> items, long totalCount, int pageSize)
            : base(items, totalCount, pageSize, false)
        {
        }
    }
}
