/*
 * Sealed list request for user group facades, typed by UserGroupsFacadeListFilter.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.UserGroupsFacade.Request;

public sealed class UserGroupFacadesListRequest : ListRequestBase<UserGroupsFacadeListFilter>
{
}
