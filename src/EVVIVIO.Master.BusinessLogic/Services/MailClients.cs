using EVVIVIO.Master.Common.Models.Entities;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;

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

    private static string? FirstSet(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));
}
