/*
 * Signs in to every server configured on a mail account and reports, for each protocol, a message
 * key that is empty on success. CheckConnectivityAsync first refuses any account whose
 * authentication type is not Standard, then checks the protocols one after another. IMAP and SMTP
 * each have their own check, which catches every exception, logs a warning with the account name
 * and maps the exception type to a key. Apart from that first refusal, the caller never sees an
 * exception.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Models.Entities;
using MailKit.Security;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Signs in to each server of a mail account and reports per protocol what failed, as a
/// localization key (empty on success); a failure is reported, never thrown.
/// </summary>
public class MailServerConnectivityService : IMailServerConnectivityService
{
    private readonly ILogger<MailServerConnectivityService> _logger;

    public MailServerConnectivityService(ILogger<MailServerConnectivityService> logger)
    {
        _logger = logger;
    }

    public async Task<Dictionary<MailProtocols, string>> CheckConnectivityAsync(MailAccountSettings mailAccount)
    {
        // This is the only exception that leaves the service, and it is thrown before any server
        // is contacted.
        if (mailAccount.AuthenticationType != MailAuthenticationTypes.Standard)
        {
            throw new NotSupportedException("Office 365 and OAuth accounts sign in with a token from Microsoft's identity platform, which this server does not support.");
        }

        var result = new Dictionary<MailProtocols, string>();
        foreach (var protocol in mailAccount.Protocols)
        {
            // Any protocol other than Imap goes through the SMTP check. If a protocol is listed
            // twice, the later result overwrites the earlier one in the dictionary.
            result[protocol.Protocol] = protocol.Protocol == MailProtocols.Imap
                ? await CheckImapAsync(mailAccount, protocol)
                : await CheckSmtpAsync(mailAccount, protocol);
        }

        return result;
    }

    private async Task<string> CheckImapAsync(MailAccountSettings account, MailAccountSettingsProtocol protocol)
    {
        try
        {
            using var client = await MailClients.ConnectImapAsync(account, protocol, CancellationToken.None);
            // Passing true asks for a clean logout before the connection closes. Disposal through
            // using still happens if the disconnect throws.
            await client.DisconnectAsync(true);
            return string.Empty;
        }
        catch (ArgumentException e)
        {
            // The catch clauses run from the most specific to the most general. A parameter
            // problem and a rejected sign-in each get their own key, and everything else falls
            // through to the generic key.
            _logger.LogWarning(e, "Incorrect IMAP parameters of mail account {Name}", account.Name);
            return "IncorrectImapParametersErrorMessage";
        }
        catch (AuthenticationException e)
        {
            _logger.LogWarning(e, "IMAP sign-in of mail account {Name} failed", account.Name);
            return "ImapAuthenticationErrorMessage";
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "IMAP connectivity check of mail account {Name} failed", account.Name);
            return "GenericImapErrorMessage";
        }
    }

    private async Task<string> CheckSmtpAsync(MailAccountSettings account, MailAccountSettingsProtocol protocol)
    {
        try
        {
            // SMTP has no separate authentication branch, so a rejected SMTP sign-in is reported
            // as GenericSmtpErrorMessage.
            await MailClients.CheckSmtpAsync(account, protocol, CancellationToken.None);
            return string.Empty;
        }
        catch (ArgumentException e)
        {
            _logger.LogWarning(e, "Incorrect SMTP parameters of mail account {Name}", account.Name);
            return "IncorrectSmtpParametersErrorMessage";
        }
        catch (Exception e)
        {
            _logger.LogWarning(e, "SMTP connectivity check of mail account {Name} failed", account.Name);
            return "GenericSmtpErrorMessage";
        }
    }
}
