/*
 * Paged audit list response; it passes the maintenance flag and the paging figures straight to the
 * shared base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.Audit;

public class AuditListResponse(
	List<AuditListItem> items, 
	long totalCount, 
	int pageSize,
	bool isMaintenanceModeActivated) 
	: ListResponseBase<AuditListItem>(items, totalCount, pageSize, isMaintenanceModeActivated);
