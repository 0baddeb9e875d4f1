/*
 * Checks several services against the shared test database. These cover mail server connectivity
 * errors per protocol, rejection of a licence built in the test, default mail account switching
 * with encrypted passwords, and access-group filtering with paging in the subscription, IDP
 * process and event log lists. Rows carry a random prefix and lists are searched by it, so rows
 * left by other tests do not change totals. Users come from RobotsTests.UserProxy: null groups
 * make an administrator, and a list of ids restricts the user to those groups.
 */
using System.Text;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.BusinessLogic.Services.Presentation;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Filters.Models.Filters;
using EVVIVIO.Master.Common.Filters.Models.Paging;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Idp.Entities;
using EVVIVIO.Master.EventHandling.Core.Data.Models;
using EVVIVIO.Master.IDP.Core.Models.Entities;
using EVVIVIO.Utilities.QLicenseCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using UserProxy = Master.Tests.Services.RobotsTests.UserProxy;

namespace Master.Tests.Services;

[Collection("Database")]
public class MailEventTests(DatabaseFixture fixture)
{
    private IMasterDatabaseFactory Db => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    /// <summary>
    /// Eight hex characters of a new GUID, fresh for every test instance.
    /// </summary>
    private readonly string _prefix = Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task UnreachableOrUnsetMailServersAreReportedPerProtocol()
    {
        var account = new MailAccountSettings { Name = "a", Login = "user", Password = "secret" };
        // Nothing is expected to answer on port 1 of the loopback address, so SMTP fails to
        // connect, while IMAP gets an empty host.
        account.Protocols.Add(new MailAccountSettingsProtocol { Protocol = MailProtocols.Smtp, Host = "127.0.0.1", Port = 1 });
        account.Protocols.Add(new MailAccountSettingsProtocol { Protocol = MailProtocols.Imap, Host = "", Port = 143 });

        var result = await new MailServerConnectivityService(NullLogger<MailServerConnectivityService>.Instance).CheckConnectivityAsync(account);

        // Results are keyed by protocol and hold message keys: a failed connection gives the
        // generic SMTP key, and an empty host gives the parameter key.
        Assert.Equal("GenericSmtpErrorMessage", result[MailProtocols.Smtp]);
        Assert.Equal("IncorrectImapParametersErrorMessage", result[MailProtocols.Imap]);
    }

    [Fact]
    public async Task LicenceManagersFindNoLicenceValid()
    {
        await InitializeAsync();
        // A licence built in the test and base64-encoded. The stored row's end date lies a year
        // ahead, so that row is not out of date.
        var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(
            $"<License><ID>{_prefix}</ID><UID>u</UID><LicenseType>StudioDefault</LicenseType><StartDate>2020-01-01</StartDate><StopDate>2099-01-01</StopDate></License>"));
        await Db.RunInTransactionAsync(async db =>
        {
            db.Insert(new RobotLicense { LicenseUid = _prefix, License = text, ExpirationDateEnd = DateTime.UtcNow.AddYears(1) });
            await db.CommitAsync();
        });
        var robots = new CompetitiveLicenseManager(Db, UserProxy.Create(null));

        // Both the robot licence manager and the master licence manager must reject it, and the
        // stored row must not show up among the valid licences.
        Assert.Equal(LicenseStatus.Invalid, robots.ValidateRobotLicense(text).Status);
        Assert.DoesNotContain(await robots.GetValidRobotLicensesAsync(), l => l.LicenseUid == _prefix);
        Assert.NotEqual(LicenseStatus.Valid, (await new MasterLicenseManager().GetMasterLicenseValidationResultAsync(text)).Status);
    }

    [Fact]
    public async Task NewDefaultMailAccountReplacesTheOldAndPasswordsStayEncrypted()
    {
        await InitializeAsync();
        // An in-memory key is enough for SecretCipher, and the same cipher later decrypts the
        // stored password.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["EncryptionKey"] = "k" }).Build();
        var cipher = new SecretCipher(configuration);
        var service = new MailAccountListService(Db, UserProxy.Create(null), new CredentialManager(cipher));

        var first = await service.CreateAsync(new MailAccountSettings { Name = _prefix + "1", IsDefault = true, Password = "p1" });
        // Creating a second default account must clear the default flag on the first.
        var second = await service.CreateAsync(new MailAccountSettings { Name = _prefix + "2", IsDefault = true });
        // An empty password on update keeps the stored one, which is why decrypting it afterwards
        // still gives p1.
        await service.UpdateAsync(new MailAccountSettings { Id = first, Name = _prefix + "1b", Password = "" });

        var stored = await service.GetByIdOrThrowAsync(first);
        Assert.False(stored.IsDefault);
        Assert.Equal(second, (await service.GetDefaultAsync())!.Id);
        // Password holds ciphertext, so it is decrypted before the comparison.
        Assert.Equal("p1", cipher.Decrypt(stored.Password!));
    }

    [Fact]
    public async Task SubscriptionListKeepsToTheAllowedGroupsOnePageAtATime()
    {
        await InitializeAsync();
        AccessGroup mine = new() { Name = _prefix + "-mine" }, other = new() { Name = _prefix + "-other" };
        await Db.RunInTransactionAsync(async db =>
        {
            // Subscriptions 1 and 4 are in mine, 2 is in no group and 3 is in other.
            foreach (var (name, group) in new[] { ("1", mine), ("2", null), ("3", other), ("4", mine) })
            {
                db.Insert(new EventSubscription { Name = _prefix + "-" + name, AccessGroup = group, CreatedOn = DateTime.UtcNow });
            }

            await db.CommitAsync();
        });
        var service = new EventSubscriptionListService(Db, UserProxy.Create(null));

        // The last two arguments skip one row and take two. The allowed rows are 1, 2 and 4 (total
        // 3); sorted by name descending they read 4, 2, 1, and skipping one leaves 2 and 1.
        var page = await service.ListAsync(
            new EventSubscriptionListFilter { SearchTerm = _prefix, AllowedAccessGroupIds = [mine.Id], IncludeSubscriptionsWithoutAccessGroup = true },
            [new ListSortingModel { Field = "Name", Dir = SortType.Descending }], 1, 2);

        Assert.Equal(3, page.Total);
        Assert.Equal([_prefix + "-2", _prefix + "-1"], page.Items.Select(i => i.Name));
    }

    [Fact]
    public async Task IdpProcessesAndEventLogShowOnlyWhatTheUsersGroupsAllow()
    {
        await InitializeAsync();
        AccessGroup mine = new() { Name = _prefix + "-mine" }, other = new() { Name = _prefix + "-other" };
        var visible = new IdpProcess { Name = _prefix + "-visible", Template = new IdpTemplate { Name = "t1", AccessGroup = mine } };
        // One item per status: Created counts as new, Pending and InProcess as in work,
        // CompleteWithError as an error, and none as completed, giving 4, 1, 2, 0, 1.
        foreach (var status in new[] { IdpQueueItemStatus.Created, IdpQueueItemStatus.Pending, IdpQueueItemStatus.InProcess, IdpQueueItemStatus.CompleteWithError })
        {
            visible.QueueItems.Add(new IdpQueueItem { Status = status, File = new IdpFile { FileName = "f" } });
        }

        await Db.RunInTransactionAsync(async db =>
        {
            db.Insert(visible);
            // This template belongs to the other group, so its process must not be listed.
            db.Insert(new IdpProcess { Name = _prefix + "-hidden", Template = new IdpTemplate { Name = "t2", AccessGroup = other } });
            // The system event has no custom type and stays visible, while the custom event's type
            // is in the other group and is filtered out.
            db.Insert(new EventLog { SystemEventTypeName = _prefix + "-system", CreatedOn = DateTime.UtcNow });
            db.Insert(new EventLog { CustomEventType = new CustomEventType { Name = _prefix + "-custom", AccessGroup = other }, CreatedOn = DateTime.UtcNow });
            await db.CommitAsync();
        });

        var page = await new IdpProcessListService(Db, UserProxy.Create([mine.Id])).ListAsync(new IdpProcessListFilter { SearchTerm = _prefix }, null, 0, 10);

        var item = Assert.Single(page.Items);
        Assert.Equal((4, 1, 2, 0, 1), (item.TotalFilesCount, item.NewFilesCount, item.FilesInWorkCount, item.FilesCompletedCount, item.FilesErrorCount));
        var events = await new EventLogListService(Db, UserProxy.Create([mine.Id])).ListAsync(new EventLogListFilter { SearchTerm = _prefix }, null, 0, 10);
        Assert.Equal([_prefix + "-system"], events.Items.Select(e => e.EventType));
        // A newly logged event is listed with status Pending.
        Assert.Equal("Pending", events.Items[0].Status);
    }

    private async Task InitializeAsync()
    {
        // Each call initialises the database in its own scope, which is disposed when the method
        // returns.
        using var scope = fixture.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<EVVIVIO.Master.BusinessLogic.Abstractions.Services.IDbInitializer>().InitializeAsync();
    }
}
