using System.Globalization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;
using MimeKit;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Mails about robot errors to the address set on an agent, when the setting turns them on.
/// </summary>
public class RobotNotificationService : IRobotNotificationService
{
    private readonly ISettingsService _settingsService;
    private readonly IMasterDatabaseFactory _database;
    private readonly IEncryptionService _encryptionService;

    public RobotNotificationService(ISettingsService settingsService, IMasterDatabaseFactory database, IEncryptionService encryptionService)
    {
        _settingsService = settingsService;
        _database = database;
        _encryptionService = encryptionService;
    }

    public async Task<bool> IsErrorNotificationEnabledAsync() =>
        bool.TryParse(await _settingsService.GetSettingsRecordAsync(SettingType.NotifyAboutRobotErrors), out var enabled) && enabled;

    /// <summary>
    /// Whether the agent's chosen statuses include the work status (the flags are named as the
    /// work statuses they stand for).
    /// </summary>
    public bool IsNotificationNeeded(NotificationStatus notificationStatuses, WorkStatus workStatus) =>
        Enum.TryParse<NotificationStatus>(workStatus.ToString(), out var status) && notificationStatuses.HasFlag(status);

    /// <summary>
    /// Mails the work item's outcome to the agent's notification addresses (separated by commas or
    /// semicolons) through the default mail account.
    /// </summary>
    public async Task SendRobotErrorNotificationAsync(long workItemId, Agent agent, CancellationToken cancellationToken)
    {
        var account = await MailClients.LoadAsync(_database, _encryptionService, m => m.IsDefault)
                      ?? throw new InvalidOperationException("There is no default mail account to send robot error notifications with.");
        var item = await _database.QueryAsync<WorkItem, WorkItem?>(q => q.Include(w => w.WorkDefinition).FirstOrDefaultAsync(w => w.Id == workItemId, cancellationToken),
                       cancellationToken: cancellationToken)
                   ?? throw new InvalidOperationException($"Work item {workItemId} not found.");

        var message = new MimeMessage { Subject = $"Robot error: agent {agent.Name}, work item {workItemId}" };
        foreach (var to in (agent.Detailed.NotificationEmail ?? string.Empty).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            message.To.Add(MailboxAddress.Parse(to));
        }

        message.Body = new TextPart("plain")
        {
            Text = string.Join(Environment.NewLine,
                $"Agent: {agent.Name}",
                $"Work definition: {item.WorkDefinition.Name}",
                $"Work item: {item.Id}",
                $"Status: {item.WorkStatus}",
                $"Started: {item.ExecutionStartTime?.ToString("u", CultureInfo.InvariantCulture)}",
                $"Ended: {item.ExecutionEndTime?.ToString("u", CultureInfo.InvariantCulture)}",
                $"Result: {item.ExecutionResult}"),
        };
        await MailClients.SendAsync(account, message, cancellationToken);
    }
}
