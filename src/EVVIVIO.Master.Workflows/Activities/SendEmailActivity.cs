using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Workflows.Contracts.Models;
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;
using EVVIVIO.Master.Workflows.Core.Engine;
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
        // The account with its passwords decrypted: they are stored encrypted.
        var account = await MailClients.LoadAsync(context.Services.GetRequiredService<IMasterDatabaseFactory>(),
                          context.Services.GetRequiredService<IEncryptionService>(), m => m.Id == accountId)
                      ?? throw new InvalidOperationException($"Mail account {accountId} not found.");

        var message = new MimeMessage();
        foreach (var to in (await context.RequiredTextAsync("To")).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            message.To.Add(MailboxAddress.Parse(to));
        }

        message.Subject = await context.TextAsync("Subject") ?? string.Empty;
        message.Body = new BodyBuilder { HtmlBody = await context.TextAsync("Body") ?? string.Empty }.ToMessageBody();

        await MailClients.SendAsync(account, message, context.CancellationToken);
        context.Comment = $"Mail sent to {string.Join(", ", message.To)}";
        return PortOutcomes.Success;
    }
}
