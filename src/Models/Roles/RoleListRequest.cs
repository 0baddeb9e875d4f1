/*
 * Unsealed list request for roles, typed by RolesListFilter, with no members of its own.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;

namespace Master.Models.Roles;

public class RoleListRequest : ListRequestBase<RolesListFilter>
{

}
