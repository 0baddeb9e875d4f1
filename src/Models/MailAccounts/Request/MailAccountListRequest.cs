/*
 * List request for mail accounts, typed with MailAccountListFilter through the shared request
 * base.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.Models.MailAccounts.Request;

public sealed class MailAccountListRequest : ListRequestBase<MailAccountListFilter>
{
}
