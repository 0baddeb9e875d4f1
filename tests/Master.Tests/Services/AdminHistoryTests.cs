/*
 * Seeds the database through the initializer and writes three history entries, two for one user
 * and one for another. It then lists the history filtered by the first user's id. Only that user's
 * two entries must come back, newest first, with the flag passed to AddHistory shown as Active or
 * Blocked.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.UserAuth;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

[Collection("Database")]
public class AdminHistoryTests(DatabaseFixture fixture)
{
    [Fact]
    public async Task TheHistoryOfOneUserListsOnlyItsStatusChangesNewestFirst()
    {
        using (var scope = fixture.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        var service = new AdminHistoryListService(fixture.Services.GetRequiredService<IMasterDatabaseFactory>());
        var user = new MasterAppUser { Id = Guid.NewGuid().ToString(), UserName = "history-user" };
        await service.AddHistory(user, "Create user", true);
        await service.AddHistory(user, "Locked", false);
        await service.AddHistory(new MasterAppUser { Id = Guid.NewGuid().ToString(), UserName = "other-user" }, "Create user", true);

        var result = await service.ListAsync(null, [], 0, 10, user.Id);

        Assert.Equal([("Locked", "Blocked"), ("Create user", "Active")], result.Items.Select(i => (i.Comment, i.Status)));
    }
}
