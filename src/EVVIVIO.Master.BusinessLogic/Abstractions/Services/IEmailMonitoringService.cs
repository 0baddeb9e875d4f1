namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// Reads mailboxes of configured mail accounts.
/// </summary>
public interface IEmailMonitoringService
{
    /// <summary>
    /// Full names of the folders of the account's mailbox.
    /// </summary>
    Task<List<string>> GetMailFolderHierarchyAsync(long? mailAccountId, CancellationToken cancellationToken);
}
