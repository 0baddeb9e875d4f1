using EVVIVIO.Master.BusinessLogic.Abstractions.Models;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Services.Abstractions;
using MailKit;
using MailKit.Search;
using Microsoft.Extensions.Logging;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads the answers to confirmations from the inbox of each waiting activity's mail account over
/// IMAP: an unread mail whose subject holds the workflow instance id answers it (the activity whose
/// id the subject also holds, else the instance's first waiting one), and the first word of its
/// text is the answer path ("1", "2", ...). An answer read is marked as seen.
/// </summary>
public class ConfirmationService : IConfirmationService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IEncryptionService _encryptionService;
    private readonly ILogger<ConfirmationService> _logger;

    public ConfirmationService(IMasterDatabaseFactory database, IEncryptionService encryptionService, ILogger<ConfirmationService> logger)
    {
        _database = database;
        _encryptionService = encryptionService;
        _logger = logger;
    }

    public async Task<List<ConfirmationResponse>> GetConfirmationResponsesAsync(List<ConfirmationPathRequest> requests)
    {
        var responses = new List<ConfirmationResponse>();
        foreach (var group in requests.Where(r => r.MailAccountId.HasValue).GroupBy(r => r.MailAccountId!.Value))
        {
            try
            {
                responses.AddRange(await ReadAsync(group.Key, group.ToList()));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Confirmation answers of mail account {Id} could not be read", group.Key);
            }
        }

        return responses;
    }

    private async Task<List<ConfirmationResponse>> ReadAsync(long accountId, List<ConfirmationPathRequest> requests)
    {
        var account = await MailClients.LoadAsync(_database, _encryptionService, m => m.Id == accountId)
                      ?? throw new InvalidOperationException($"Mail account {accountId} not found.");
        if (account.AuthenticationType != MailAuthenticationTypes.Standard)
        {
            throw new NotSupportedException("Office 365 and OAuth mailboxes are read with a token from Microsoft's identity platform, which this server does not support.");
        }

        var imap = account[MailProtocols.Imap] ?? throw new InvalidOperationException($"Mail account {account.Name} has no IMAP server.");
        using var client = await MailClients.ConnectImapAsync(account, imap, CancellationToken.None);
        await client.Inbox.OpenAsync(FolderAccess.ReadWrite);
        var responses = new List<ConfirmationResponse>();
        foreach (var uid in await client.Inbox.SearchAsync(SearchQuery.NotSeen))
        {
            var message = await client.Inbox.GetMessageAsync(uid);
            var subject = message.Subject ?? string.Empty;
            var waiting = requests.Where(r => subject.Contains(r.WorkflowInstanceId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList();
            var request = waiting.FirstOrDefault(r => subject.Contains(r.ActivityId.ToString(), StringComparison.OrdinalIgnoreCase)) ?? waiting.FirstOrDefault();
            var path = AnswerPath(message.TextBody);
            if (request == null || path == null)
            {
                continue;
            }

            requests.Remove(request);
            responses.Add(new ConfirmationResponse { ActivityId = request.ActivityId, WorkflowInstanceId = request.WorkflowInstanceId, WorkflowSchemaId = request.WorkflowSchemaId, Path = path });
            await client.Inbox.AddFlagsAsync(uid, MessageFlags.Seen, true);
        }

        await client.DisconnectAsync(true);
        return responses;
    }

    /// <summary>
    /// The first word of the text when it is a number (the answers are named by numbers), else null.
    /// </summary>
    private static string? AnswerPath(string? text)
    {
        var word = (text ?? string.Empty).Split((char[]?)null, 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault()?.TrimEnd('.', ',', ';', ':', ')');
        return !string.IsNullOrEmpty(word) && word.All(char.IsAsciiDigit) ? word : null;
    }
}
