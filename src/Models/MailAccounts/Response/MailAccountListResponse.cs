/*
 * Holds one page of mail account items with the total count and page size; the base's last
 * argument is fixed to false.
 */
using Master.Models.Common;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace Master.Models.MailAccounts.Response;

public sealed class MailAccountListResponse : ListResponseBase<MailAccountListItem>
{
    public MailAccountListResponse(List<MailAccountListItem> items, long totalCount, int pageSize)
        : base(items, totalCount, pageSize, false)
    {
    }
}
