/*
 * Names the mail account creation body and adds nothing to MailAccountApiModel.
 */
using EVVIVIO.Master.Contracts.Models;

namespace EVVIVIO.Master.Contracts.Requests.V2.MailAccounts;

public class MailAccountCreateRequest : MailAccountApiModel
{
}
