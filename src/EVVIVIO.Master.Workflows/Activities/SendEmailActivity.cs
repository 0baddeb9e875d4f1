using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MimeKit;

namespace EVVIVIO.Master.Workflows.Activities;

/// <summary>
/// Sends a mail through the SMTP server of a mail account. Recipients are separated by commas or
/// semicolons; the body is HTML.
/// </summary>
public sealed class SendEmailActivity : IActivity
{
    public ActivityDefinition Definition { get; } = ActivityDefinitions.Create<SendEmailActivity>("SendEmail", "Sends a mail",
        [ActivityDefinitions.In, ActivityDefinitions.Success, ActivityDefinitions.Error],
        [
            new ActivityParameter.SelectorParameter<SelectorData.LongData>("MailAccount", true, ParameterSourceTypes.SmtpMailAccounts) { DisplayOnBlock = true },
            new ActivityParameter.PlainTextParameter("To", true) { DisplayOnBlock = true },
            new ActivityParameter.PlainTextParameter("Subject"),
            new ActivityParameter.RichTextParameter("Body"),
        ]);

    public async Task<PortOutcomes> ExecuteAsync(ActivityContext context)
    {
        var accountId = await context.RequiredNumberAsync("MailAccount");
        var smtp = await context.Services.GetRequiredService<IMasterDatabaseFactory>().QueryAsync<MailAccountSettingsProtocol, MailAccountSettingsProtocol?>(q => q
                       .Include(p => p.MailAccountSettings)
                       .FirstOrDefaultAsync(p => p.MailAccountSettingsId == accountId && p.Protocol == MailProtocols.Smtp))
                   ?? throw new InvalidOperationException($"Mail account {accountId} has no SMTP server.");
        var account = smtp.MailAccountSettings;

        var message = new MimeMessage();
        message.From.Add(MailboxAddress.Parse(smtp.Email ?? account.Email ?? throw new InvalidOperationException($"Mail account {account.Name} has no address.")));
        foreach (var to in (await context.RequiredTextAsync("To")).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            message.To.Add(MailboxAddress.Parse(to));
        }

        message.Subject = await context.TextAsync("Subject") ?? string.Empty;
        message.Body = new BodyBuilder { HtmlBody = await context.TextAsync("Body") ?? string.Empty }.ToMessageBody();

        using var client = new SmtpClient();
        await client.ConnectAsync(smtp.Host, smtp.Port, smtp.EnableSsl ? SecureSocketOptions.Auto : SecureSocketOptions.None, context.CancellationToken);
        if (!smtp.AnonymousAuthentication)
        {
            await client.AuthenticateAsync(smtp.Login ?? account.Login, smtp.Password ?? account.Password, context.CancellationToken);
        }

        await client.SendAsync(message, context.CancellationToken);
        await client.DisconnectAsync(true, context.CancellationToken);
        context.Comment = $"Mail sent to {string.Join(", ", message.To)}";
        return PortOutcomes.Success;
    }
}
