/*
 * Tests two things against the shared test database: re-encrypting stored secrets under a new key,
 * and mailing robot errors. The first test nulls every stored secret and removes stored key
 * settings. It then seeds an agent password and a credential parameter, encrypted by a
 * CredentialManager built on a SecretCipher. It calls ChangeCredentialInfo twice, first with an
 * undecryptable mail account present and then after that account is removed, and checks that a
 * fresh cipher still reads the results. The second test runs a one-connection SMTP responder on a
 * loopback port, makes the mail account pointing to it the only default, and checks the envelope
 * and subject that RobotNotificationService sends.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using System.Net;
using System.Net.Sockets;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

/// <summary>
/// Classes in the same xUnit collection share one DatabaseFixture and never run in parallel with
/// each other, so these tests can rewrite whole tables.
/// </summary>
[Collection("Database")]
public class SecretServicesTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Resolved on every access from the fixture's root provider, so all tests and helpers use the
    /// same factory registration.
    /// </summary>
    private IMasterDatabaseFactory Factory => fixture.Services.GetRequiredService<IMasterDatabaseFactory>();

    [Fact]
    public async Task ChangingTheSecretKeyKeepsEverySecretReadable()
    {
        using (var scope = fixture.Services.CreateScope())
        {
            // The initializer is resolved inside a scope that is disposed right after, so scoped
            // services it uses are not kept alive for the rest of the test.
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        // Secrets that other tests stored under other keys are cleared, with any stored key.
        await using (var context = fixture.CreateContext())
        {
            // ExecuteUpdateAsync sends one set-based UPDATE without loading entities. Nulling
            // these columns in every table that holds secrets means the later change only meets
            // secrets made here, so Assert.Single on the refusal sees exactly the one foreign
            // secret.
            await context.Set<DetailedAgent>().ExecuteUpdateAsync(s => s.SetProperty(d => d.Password, (string)null));
            await context.Set<RpaParameter>().ExecuteUpdateAsync(s => s.SetProperty(p => p.Value, (string)null));
            await context.Set<AgentParameter>().ExecuteUpdateAsync(s => s.SetProperty(p => p.Value, (string)null));
            await context.Set<MailAccountSettings>().ExecuteUpdateAsync(s => s.SetProperty(m => m.Password, (string)null));
            await context.Set<MailAccountSettingsProtocol>().ExecuteUpdateAsync(s => s.SetProperty(p => p.Password, (string)null));
            // Both setting types are deleted outright, so no key stored by an earlier test stays
            // in the table.
            await context.Set<Setting>().Where(s => s.SettingType == SettingType.SecretKey || s.SettingType == SettingType.ActiveDirectoryBindingSecret).ExecuteDeleteAsync();
        }

        // The same configuration object is reused for the second cipher later, so both ciphers
        // start from the same configured key.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["EncryptionKey"] = "seed" }).Build();
        // An ephemeral provider keeps its keys in memory for that instance only. This instance is
        // shared with the later reading cipher, and a new instance at the end stands for lost
        // keys.
        var protection = new EphemeralDataProtectionProvider();
        var cipher = new SecretCipher(configuration, Factory, protection);
        var manager = new CredentialManager(cipher, Factory);
        // The password is encrypted before insert, so agent.Detailed.Password keeps the pre-change
        // ciphertext to compare against after the change.
        var agent = new Agent { Name = "secret-agent", Key = Guid.NewGuid(), Detailed = new DetailedAgent { WithCredential = true, Password = manager.EncryptData("agent-pass") } };
        var parameter = new RpaParameter { Key = "secret-credential", Type = DataType.Credential, Value = manager.EncryptData("{\"Login\":\"u\",\"Password\":\"p\"}") };
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(agent);
            db.Insert(parameter);
            await db.CommitAsync();
        });

        // A secret that the key cannot decrypt stops the change and is named.
        var foreign = new MailAccountSettings { Name = "foreign-key", Password = SecretCipher.Encrypt("x", SecretCipher.NewKey()) };
        // The foreign secret is committed in its own transaction, so it is in the table when
        // ChangeCredentialInfo reads.
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(foreign);
            await db.CommitAsync();
        });
        // The refusal reports IsSuccess false, and FailedSecrets carries the mail account's name
        // as SecretKey; the tuple compares both in one assertion.
        var refused = await manager.ChangeCredentialInfo(true);
        Assert.Equal((false, "foreign-key"), (refused.IsSuccess, Assert.Single(refused.FailedSecrets).SecretKey));
        await using (var context = fixture.CreateContext())
        {
            // With the undecryptable row gone, the second attempt meets only secrets that the
            // current key can read.
            await context.Set<MailAccountSettings>().Where(m => m.Id == foreign.Id).ExecuteDeleteAsync();
        }

        var result = await manager.ChangeCredentialInfo(true);

        Assert.True(result.IsSuccess);
        Assert.True(await manager.CredentialInfoIsUpToDate());
        // The raw column values are queried directly, so the comparison sees what is stored and
        // not a decrypted view.
        var storedPassword = (await Factory.QueryAsync<DetailedAgent, string>(q => q.Where(d => d.Id == agent.Id).Select(d => d.Password).SingleAsync()));
        var storedValue = (await Factory.QueryAsync<RpaParameter, string>(q => q.Where(p => p.Id == parameter.Id).Select(p => p.Value).SingleAsync()));
        // A stored value that differs from the pre-change ciphertext shows the agent password was
        // re-encrypted.
        Assert.NotEqual(agent.Detailed.Password, storedPassword);
        // A new cipher reads the changed key from the database.
        var encryption = new EncryptionService(new SecretCipher(configuration, Factory, protection));
        Assert.Equal("agent-pass", await encryption.DecryptValue(storedPassword));
        Assert.Equal("{\"Login\":\"u\",\"Password\":\"p\"}", await encryption.DecryptValue(storedValue));
        // With the Data Protection keys lost, the stored key is no longer up to date.
        Assert.False(await new EncryptionService(new SecretCipher(configuration, Factory, new EphemeralDataProtectionProvider())).CredentialInfoIsUpToDate());
    }

    [Fact]
    public async Task ARobotErrorIsMailedToTheAgentsAddressesThroughTheDefaultMailAccount()
    {
        // Port 0 lets the operating system pick a free port; the chosen port is read from
        // LocalEndpoint when the protocol row is built.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The responder starts before the notification is sent and accepts exactly one client, so
        // the test waits on this task for everything the client said.
        var received = Task.Run(async () =>
        {
            // A plain SMTP server that accepts one mail and records what it was told.
            using var client = await listener.AcceptTcpClientAsync();
            using var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
            var lines = new List<string>();
            await writer.WriteLineAsync("220 test");
            // Each command is recorded until QUIT or until the client closes (ReadLineAsync
            // returns null), and every command is answered with 250.
            for (var line = await reader.ReadLineAsync(); line != null && !line.StartsWith("QUIT"); line = await reader.ReadLineAsync())
            {
                lines.Add(line);
                // After DATA the responder replies 354 and collects message lines up to the lone
                // dot, so header lines such as Subject also land in the list.
                if (line.StartsWith("DATA"))
                {
                    await writer.WriteLineAsync("354 go on");
                    for (line = await reader.ReadLineAsync(); line != "."; line = await reader.ReadLineAsync())
                    {
                        lines.Add(line);
                    }
                }
                await writer.WriteLineAsync("250 ok");
            }
            await writer.WriteLineAsync("221 bye");
            return lines;
        });
        await using (var context = fixture.CreateContext())
        {
            // Clearing IsDefault on every account leaves the one inserted below as the only
            // default, so the service can only send through it.
            await context.Set<MailAccountSettings>().ExecuteUpdateAsync(s => s.SetProperty(m => m.IsDefault, false));
        }
        // Two recipients are separated by a semicolon; the assertions expect one RCPT TO per
        // address.
        var agent = new Agent { Name = "failing-agent", Key = Guid.NewGuid(), Detailed = new DetailedAgent { NotificationEmail = "ops@example.test; dev@example.test" } };
        var item = new WorkItem { WorkDefinition = new WorkDefinition { Name = "notify", Project = new RpaProject { Name = "notify" }, WorkQueue = new WorkQueue { Name = "notify" } }, WorkStatus = WorkStatus.Failed };
        // The item points at the same WorkQueue instance as its definition, so one queue row is
        // inserted and shared by both.
        item.WorkQueue = item.WorkDefinition.WorkQueue;
        await Factory.RunInTransactionAsync(async db =>
        {
            db.Insert(agent);
            db.Insert(item);
            // Anonymous authentication means this account needs no stored password to send.
            db.Insert(new MailAccountSettings
            {
                Name = "notifier", Email = "master@example.test", IsDefault = true,
                Protocols = [new MailAccountSettingsProtocol { Protocol = MailProtocols.Smtp, Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, AnonymousAuthentication = true }],
            });
            await db.CommitAsync();
        });
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["EncryptionKey"] = "seed" }).Build();

        await new RobotNotificationService(null, Factory, new EncryptionService(new SecretCipher(configuration))).SendRobotErrorNotificationAsync(item.Id, agent, CancellationToken.None);

        // Awaiting the responder waits until it saw QUIT or a close, so all lines are present
        // before the assertions run.
        var lines = await received;
        listener.Stop();
        // The sender address is the default account's Email.
        Assert.Contains("MAIL FROM:<master@example.test>", lines);
        Assert.Contains("RCPT TO:<ops@example.test>", lines);
        Assert.Contains("RCPT TO:<dev@example.test>", lines);
        Assert.Contains(lines, l => l.StartsWith("Subject: Robot error: agent failing-agent"));
    }
}
