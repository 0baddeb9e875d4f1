/*
 * Reads one mail account by id and reports whether any IMAP settings exist.
 */
using EVVIVIO.Master.Common.Models.Entities;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IMailAccountsService
{
    Task<MailAccountSettings> GetByIdAsync(long id);

    Task<bool> CheckImapSettingsExistsAsync();
}
