/*
 * Paged audit list request whose filter set uses the audit filter type.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Audit;

public sealed class AuditListRequest : ListRequestBase<AuditListFilter>
{
}
