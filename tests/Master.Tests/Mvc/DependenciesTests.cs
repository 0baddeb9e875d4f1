/*
 * Runs DependenciesService against the shared database: it creates a dependency with version
 * 1.10.0, uploads 1.9.0, and expects "1.10" to fail in the database as a duplicate. It then checks
 * the list row and deletes the dependency.
 */
using System.Text;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Mvc;

/// <summary>
/// The dependency screens: versions are unique per dependency, the list shows the highest one.
/// </summary>
[Collection("Database")]
public class DependenciesTests(DatabaseFixture fixture)
{
    private static DependencyVersionModelNew Version(string version) =>
        new() { Version = version, License = "MIT", Authors = ["Ann, Bob"], FileStream = new MemoryStream(Encoding.UTF8.GetBytes(version)) };

    [Fact]
    public async Task AVersionIsTakenOnceAndTheListShowsTheHighest()
    {
        await using (var context = fixture.CreateContext())
        {
            await context.Database.EnsureCreatedAsync();
        }

        var service = new DependenciesService(fixture.Services.GetRequiredService<IMasterDatabaseFactory>());
        var model = new DependencyModelNew { Name = "Robot.Tools." + Guid.NewGuid(), FileType = "NuGet", Tags = ["rpa"], Version = Version("1.10.0") };
        await service.CreateAsync(model);
        await service.UploadVersionAsync(model.Id, Version("1.9.0"));
        // "1.10" collides with "1.10.0", so the unique rule applies to versions that are equal as
        // numbers, not only to identical text.
        await Assert.ThrowsAsync<Microsoft.EntityFrameworkCore.DbUpdateException>(() => service.UploadVersionAsync(model.Id, Version("1.10")));

        var row = (await service.ListAsync(null, null, 0, 0)).Items.Single(d => d.Id == model.Id);
        // The highest version is 1.10.0 and not 1.9.0, which shows the comparison is numeric;
        // "1.9.0" would win as text.
        Assert.Equal(("1.10.0", "Ann|Bob", "rpa"), (row.LastVersion, string.Join('|', row.Authors), string.Join('|', row.Tags)));

        await service.DeleteAsync(model.Id);
        Assert.Null(await service.GetAsync(model.Id));
    }
}
