using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using Microsoft.EntityFrameworkCore;
using MimeKit;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Signs in to a mail account's servers with MailKit, with the protocol's own credentials where it
/// has them, else the account's (the login, else the address).
/// </summary>
internal static class MailClients
{
    /// <summary>
    /// How long a server may take to answer one command.
    /// </summary>
    private const int TimeoutMilliseconds = 15000;

    public static async Task<ImapClient> ConnectImapAsync(MailAccountSettings account, MailAccountSettingsProtocol protocol, CancellationToken cancellationToken)
    {
        var client = new ImapClient { Timeout = TimeoutMilliseconds };
        try
        {
            await SignInAsync(client, account, protocol, cancellationToken);
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    public static async Task CheckSmtpAsync(MailAccountSettings account, MailAccountSettingsProtocol protocol, CancellationToken cancellationToken)
    {
        using var client = new SmtpClient { Timeout = TimeoutMilliseconds };
        await SignInAsync(client, account, protocol, cancellationToken);
        await client.NoOpAsync(cancellationToken);
        await client.DisconnectAsync(true, cancellationToken);
    }

    /// <summary>
    /// Sends the message through the account's SMTP server, from the server's address, else the account's.
    /// </summary>
    public static async Task SendAsync(MailAccountSettings account, MimeMessage message, CancellationToken cancellationToken)
    {
        var smtp = account[EVVIVIO.Master.Common.Enums.MailProtocols.Smtp]
                   ?? throw new InvalidOperationException($"Mail account {account.Name} has no SMTP server.");
        message.From.Add(MailboxAddress.Parse(FirstSet(smtp.Email, account.Email) ?? throw new InvalidOperationException($"Mail account {account.Name} has no address.")));
        using var client = new SmtpClient { Timeout = TimeoutMilliseconds };
        await SignInAsync(client, account, smtp, cancellationToken);
        await client.SendAsync(message, cancellationToken);
        await client.DisconnectAsync(true, cancellationToken);
    }

    /// <summary>
    /// The first account that matches, with its servers and their passwords decrypted (no access
    /// group restriction: for the server's own mail).
    /// </summary>
    public static async Task<MailAccountSettings?> LoadAsync(IMasterDatabaseFactory database, IEncryptionService encryption,
        System.Linq.Expressions.Expression<Func<MailAccountSettings, bool>> which)
    {
        var account = await database.QueryAsync<MailAccountSettings, MailAccountSettings?>(q => q.Include(m => m.Protocols).FirstOrDefaultAsync(which));
        if (account != null)
        {
            account.Password = await DecryptAsync(encryption, account.Password);
            foreach (var protocol in account.Protocols)
            {
                protocol.Password = await DecryptAsync(encryption, protocol.Password);
            }
        }

        return account;
    }

    /// <summary>
    /// SSL from the start with EnableSsl, else STARTTLS where the server offers it.
    /// </summary>
    private static async Task SignInAsync(IMailService client, MailAccountSettings account, MailAccountSettingsProtocol protocol, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(protocol.Host) || protocol.Port <= 0)
        {
            throw new ArgumentException($"The {protocol.Protocol} server of mail account {account.Name} is not set.");
        }

        await client.ConnectAsync(protocol.Host, protocol.Port, protocol.EnableSsl, cancellationToken);
        if (protocol.AnonymousAuthentication)
        {
            return;
        }

        var login = FirstSet(protocol.Login, protocol.Email, account.Login, account.Email);
        var password = !string.IsNullOrEmpty(protocol.Login) || !string.IsNullOrEmpty(protocol.Email) ? protocol.Password : account.Password;
        await client.AuthenticateAsync(login ?? string.Empty, password ?? string.Empty, cancellationToken);
    }

    private static async Task<string?> DecryptAsync(IEncryptionService encryption, string? value) =>
        string.IsNullOrEmpty(value) ? value : await encryption.DecryptValue(value);

    private static string? FirstSet(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));
}
