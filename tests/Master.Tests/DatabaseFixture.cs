/*
 * Builds one service provider over the program's database registrations and Identity stores, for
 * every test in the Database collection to share. The in-memory values give a local connection
 * string and the default admin login; environment variables are added after them, so a variable
 * with the same key wins. The database is dropped once before the collection's first test, and the
 * tests then create the schema themselves.
 */
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using EVVIVIO.Master.Infrastructure.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests;

/// <summary>
/// A fresh database on the PostgreSQL server that .ci/run starts (connection string from the
/// environment variable ConnectionStrings__DefaultConnection), with the program's database services.
/// </summary>
public sealed class DatabaseFixture : IAsyncLifetime
{
    public ServiceProvider Services { get; }

    public DatabaseFixture()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = "Host=localhost;Database=master_tests;Username=master;Password=master",
                ["DefaultAdmin:Login"] = "admin",
                ["DefaultAdmin:Password"] = "Admin123!",
            })
            .AddEnvironmentVariables()
            .Build();
        var services = new ServiceCollection().AddSingleton<IConfiguration>(configuration).AddLogging();
        services.AddAppDatabases(configuration).RegisterDbFactory(configuration);
        services.AddIdentityCore<MasterAppUser>().AddRoles<MasterAppRole>().AddEntityFrameworkStores<MasterDbContext>();
        Services = services.BuildServiceProvider();
    }

    /// <summary>
    /// Each call gives a new context, which the caller must dispose.
    /// </summary>
    public MasterDbContext CreateContext() => Services.GetRequiredService<IDbContextFactory<MasterDbContext>>().CreateDbContext();

    public async Task InitializeAsync()
    {
        await using var context = CreateContext();
        // Deletes rather than creates, so no schema or rows are left from an earlier run; xUnit
        // calls InitializeAsync before the first test of the collection.
        await context.Database.EnsureDeletedAsync();
    }

    public async Task DisposeAsync() => await Services.DisposeAsync();
}

/// <summary>
/// Tests marked with this collection share the one fixture and do not run in parallel with each
/// other.
/// </summary>
[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<DatabaseFixture>;
