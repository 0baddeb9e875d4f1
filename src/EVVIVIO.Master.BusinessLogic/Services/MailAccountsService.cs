using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Infrastructure.Exceptions;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Services.Abstractions;
using Microsoft.EntityFrameworkCore;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Mail accounts as the mail code uses them: with their passwords readable.
/// </summary>
public class MailAccountsService : IMailAccountsService
{
    private readonly IMasterDatabaseFactory _database;
    private readonly IMasterUser _user;
    private readonly IEncryptionService _encryptionService;

    public MailAccountsService(IMasterDatabaseFactory database, IMasterUser user, IEncryptionService encryptionService)
    {
        _database = database;
        _user = user;
        _encryptionService = encryptionService;
    }

    /// <summary>
    /// The account of the user's access groups with its protocols, passwords decrypted.
    /// </summary>
    public async Task<MailAccountSettings> GetByIdAsync(long id)
    {
        var account = await _database.GetByIdAsync<MailAccountSettings>(id, q => q.Include(m => m.Protocols), _user)
                      ?? throw new ItemNotFoundException($"Mail account {id} not found");
        account.Password = await DecryptAsync(account.Password);
        foreach (var protocol in account.Protocols)
        {
            protocol.Password = await DecryptAsync(protocol.Password);
        }

        return account;
    }

    /// <summary>
    /// Whether any account has an IMAP server to read answers from.
    /// </summary>
    public Task<bool> CheckImapSettingsExistsAsync() =>
        _database.HasAnyAsync<MailAccountSettingsProtocol>(p => p.Protocol == MailProtocols.Imap && p.Host != null && p.Host != "");

    private async Task<string?> DecryptAsync(string? value) =>
        string.IsNullOrEmpty(value) ? value : await _encryptionService.DecryptValue(value);
}
