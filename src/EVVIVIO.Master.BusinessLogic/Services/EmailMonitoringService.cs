/*
 * Lists the folder names of a mail account's IMAP mailbox. It loads the account, refuses anything
 * but standard authentication and connects to the account's IMAP server. It then walks every
 * personal namespace and returns the folders' full names, without duplicates and sorted without
 * regard to case.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using MailKit;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads the mailboxes of mail accounts over IMAP.
/// </summary>
public class EmailMonitoringService : IEmailMonitoringService
{
    private readonly IMailAccountsService _mailAccountsService;

    public EmailMonitoringService(IMailAccountsService mailAccountsService)
    {
        _mailAccountsService = mailAccountsService;
    }

    /// <summary>
    /// Every folder of the personal namespaces, subscribed or not, by full name; none while no
    /// account is chosen.
    /// </summary>
    public async Task<List<string>> GetMailFolderHierarchyAsync(long? mailAccountId, CancellationToken cancellationToken)
    {
        // A null account id yields an empty list before any database or network access.
        if (mailAccountId is not long id)
        {
            return [];
        }

        var account = await _mailAccountsService.GetByIdAsync(id);
        if (account.AuthenticationType != MailAuthenticationTypes.Standard)
        {
            throw new NotSupportedException("Office 365 and OAuth mailboxes are read through Microsoft Graph with a token from Microsoft's identity platform, which this server does not support.");
        }

        var imap = account[MailProtocols.Imap]
                   ?? throw new InvalidOperationException($"Mail account {account.Name} has no IMAP server.");
        using var client = await MailClients.ConnectImapAsync(account, imap, cancellationToken);
        var folders = new List<string>();
        foreach (var space in client.PersonalNamespaces)
        {
            // StatusItems.None requests no folder status, and false includes unsubscribed folders
            // as well as subscribed ones.
            foreach (var folder in await client.GetFoldersAsync(space, StatusItems.None, false, cancellationToken))
            {
                folders.Add(folder.FullName);
            }
        }

        await client.DisconnectAsync(true, cancellationToken);
        // A folder reached from more than one namespace appears once. The ordinal case-insensitive
        // sort puts "Archive" before "inbox".
        return folders.Distinct().Order(StringComparer.OrdinalIgnoreCase).ToList();
    }
}
