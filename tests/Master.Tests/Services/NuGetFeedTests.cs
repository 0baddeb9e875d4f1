/*
 * Tests the package feed services. Personal access tokens are minted, checked for scope, listed
 * and revoked. A package built in memory is pushed, refused on a second push of the same version,
 * and then found in the registration index and the dependency list. Each test initialises the
 * database through the fixture, then builds its own provider holding only the fixture's database
 * factory and the feed services.
 */
using System.IO.Compression;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Infrastructure.Bootstrap;
using EVVIVIO.Master.NuGetServer.Core.Services;
using EVVIVIO.Master.NuGetServer.Core.Services.Indexing;
using EVVIVIO.Master.NuGetServer.Services.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace Master.Tests.Services;

[Collection("Database")]
public class NuGetFeedTests(DatabaseFixture fixture)
{
    /// <summary>
    /// Random id starting with T, used both as the token owner and as the package id prefix.
    /// </summary>
    private readonly string _prefix = "T" + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task MintedTokenValidatesWithItsScopeUntilRevoked()
    {
        using var scope = await ServicesAsync();
        var tokens = scope.ServiceProvider.GetRequiredService<IPersonalAccessTokenService>();

        // Grants only the Nuget scope with no expiry; the call returns the new id and the plain
        // token value.
        var (id, value) = await tokens.CreateAsync(_prefix, "feed", [PatScope.Nuget], null);
        var pat = await tokens.ValidateAsync(value);

        Assert.Equal(id, pat!.Id);
        Assert.True(tokens.HasScope(pat, PatScope.Nuget));
        Assert.False(tokens.HasScope(pat, PatScope.Mcp));
        var stored = Assert.Single(await tokens.ListByUserAsync(_prefix));
        // Nothing past the token's first eight characters may appear in the stored prefix and hash
        // together.
        Assert.DoesNotContain(value[8..], stored.TokenPrefix + stored.TokenHash);
        await tokens.RevokeAsync(id, _prefix);
        // A revoked token no longer validates.
        Assert.Null(await tokens.ValidateAsync(value));
    }

    [Fact]
    public async Task PushedPackageIsInTheRegistrationIndexAndTheList()
    {
        using var scope = await ServicesAsync();
        var indexing = scope.ServiceProvider.GetRequiredService<IPackageIndexingService>();

        Assert.Equal(PackageIndexingResult.Success, await indexing.IndexAsync(Nupkg("1.2.0"), default));
        // 1.2 counts as the same version as 1.2.0, so the second push is refused.
        Assert.Equal(PackageIndexingResult.PackageAlreadyExists, await indexing.IndexAsync(Nupkg("1.2"), default));
        // The index is looked up by the lower-cased id, while the catalog entry keeps the original
        // casing and the full 1.2.0 form.
        var index = await scope.ServiceProvider.GetRequiredService<IPackageMetadataService>().GetRegistrationIndexOrNullAsync(_prefix.ToLower() + ".lib", default);

        var entry = Assert.Single(Assert.Single(index!.Pages).Items).CatalogEntry;
        Assert.Equal((_prefix + ".Lib", "1.2.0"), (entry.PackageId, entry.Version));
        Assert.Contains("Newtonsoft.Json", entry.DependencyGroups!.Value.GetRawText());
        // The dependency list must report 1.2.0 as the package's last version.
        var list = await scope.ServiceProvider.GetRequiredService<INugetDependencyListService>().ListAsync(null, [], 0, 0);
        Assert.Equal("1.2.0", Assert.Single(list.Items, i => i.Name == _prefix + ".Lib").LastVersion);
    }

    private async Task<IServiceScope> ServicesAsync()
    {
        using (var init = fixture.Services.CreateScope())
        {
            await init.ServiceProvider.GetRequiredService<IDbInitializer>().InitializeAsync();
        }

        // The returned scope belongs to the caller, which disposes it with using.
        return new ServiceCollection().AddSingleton(fixture.Services.GetRequiredService<IMasterDatabaseFactory>())
            .AddNugetServices().BuildServiceProvider().CreateScope();
    }

    private MemoryStream Nupkg(string version)
    {
        var stream = new MemoryStream();
        // leaveOpen true keeps the stream usable after the archive is disposed, and disposing the
        // archive is what writes the zip directory.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            // The writer is disposed before the archive, so the nuspec text is flushed into the
            // entry first.
            using var writer = new StreamWriter(zip.CreateEntry(_prefix + ".Lib.nuspec").Open());
            writer.Write($"""
                <?xml version="1.0" encoding="utf-8"?>
                <package xmlns="http://schemas.microsoft.com/packaging/2013/05/nuspec.xsd">
                  <metadata>
                    <id>{_prefix}.Lib</id><version>{version}</version><authors>Ann</authors><description>Lib</description>
                    <dependencies><group targetFramework="net8.0"><dependency id="Newtonsoft.Json" version="13.0.1" /></group></dependencies>
                  </metadata>
                </package>
                """);
        }

        // Rewinds the stream so the indexer reads the package from the start.
        stream.Position = 0;
        return stream;
    }
}
