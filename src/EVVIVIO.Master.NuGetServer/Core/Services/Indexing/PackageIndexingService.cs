/*
 * Reads an uploaded .nupkg into memory, takes its id, version, description, tags, authors and
 * dependency groups from the nuspec, and records them in one database transaction together with
 * the package file itself. The upload is buffered first because the same bytes are read twice:
 * once by the archive reader and once by the file store. The buffer's position is therefore
 * rewound before each read. Existing package, tag and author rows are reused by name. A version
 * that already exists makes the call report PackageAlreadyExists without committing anything.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EVVIVIO.Master.BusinessLogic.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Infrastructure;
using Microsoft.EntityFrameworkCore;
using NuGet.Packaging;

namespace EVVIVIO.Master.NuGetServer.Core.Services.Indexing;

/// <summary>
/// Adds an uploaded .nupkg to the NuGet feed: the package is read from its manifest, the file kept
/// as a stored file.
/// </summary>
public class PackageIndexingService : IPackageIndexingService
{
    /// <summary>
    /// Null members are left out of the stored dependency JSON rather than written as null, such as
    /// the framework of a group that applies to any framework.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
    private readonly IMasterDatabaseFactory _database;

    public PackageIndexingService(IMasterDatabaseFactory database)
    {
        _database = database;
    }

    /// <exception cref="InvalidDataException">the stream is not a NuGet package</exception>
    public async Task<PackageIndexingResult> IndexAsync(Stream packageStream, CancellationToken cancellationToken)
    {
        // Disposed at the end of the call, after both the archive reader and the file store have
        // read it.
        using var buffer = new MemoryStream();
        await packageStream.CopyToAsync(buffer, cancellationToken);
        buffer.Position = 0;
        NuspecReader nuspec;
        try
        {
            // leaveStreamOpen keeps the buffer usable after the reader is disposed, since the same
            // buffer is stored as the package file further down.
            using var reader = new PackageArchiveReader(buffer, leaveStreamOpen: true);
            nuspec = reader.NuspecReader;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Any failure to open the archive or read its nuspec becomes InvalidDataException.
            // Cancellation is excluded by the filter, so callers still see it as cancellation.
            throw new InvalidDataException("The file is not a NuGet package.", e);
        }

        var id = nuspec.GetId();
        // The normalized form makes the duplicate check and the stored value independent of how
        // the nuspec wrote the version, e.g. 1.0 becomes 1.0.0.
        var version = nuspec.GetVersion().ToNormalizedString();
        // The transaction body assigns this variable; it stays Success unless that version is
        // found to exist already.
        var result = PackageIndexingResult.Success;
        await _database.RunInTransactionAsync(async db =>
        {
            // Package names match whatever their case. Tags are loaded with the package so that
            // its tag list can be replaced below.
            var package = await db.FindAsync<EFNugetDependency>(p => p.Name.ToLower() == id.ToLower(), q => q.Include(p => p.NugetTags), cancellationToken);
            if (package != null && await db.FindAsync<EFNugetDependencyVersion>(
                    v => v.NugetDependencyId == package.Id && v.Version.ToLower() == version.ToLower(), cancellationToken: cancellationToken) != null)
            {
                // Returning before CommitAsync leaves the database as it was, even when the
                // package row was found.
                result = PackageIndexingResult.PackageAlreadyExists;
                return;
            }

            // First upload of this id: the package row is created under the id exactly as the
            // nuspec spells it.
            if (package == null)
            {
                package = new EFNugetDependency { Name = id, CreatedOn = DateTime.UtcNow };
                db.Insert(package);
            }

            package.Description = nuspec.GetDescription();
            package.Tags = nuspec.GetTags();
            package.NugetTags.Clear();
            // The tag list is cleared and rebuilt, so it always follows the newest upload. Tags
            // are split on spaces, commas and semicolons, trimmed and deduplicated. Each one is
            // linked to an existing tag row of that name, or to a new row.
            foreach (var name in Names(package.Tags, ' ', ',', ';'))
            {
                package.NugetTags.Add(await db.FindAsync<EFNugetTag>(t => t.Name == name, cancellationToken: cancellationToken) ?? new EFNugetTag { Name = name });
            }

            var authors = new List<EFNugetAuthor>();
            // Authors are split on commas only, so a name with spaces such as a full name stays
            // whole. The raw author string is also stored on the version.
            foreach (var name in Names(nuspec.GetAuthors(), ','))
            {
                authors.Add(await db.FindAsync<EFNugetAuthor>(a => a.Name == name, cancellationToken: cancellationToken) ?? new EFNugetAuthor { Name = name });
            }

            // The archive reader moved the buffer's position, so it is rewound to store the whole
            // file from its first byte.
            buffer.Position = 0;
            db.Insert(new EFNugetDependencyVersion
            {
                NugetAuthors = authors,
                NugetDependency = package,
                Version = version,
                Authors = nuspec.GetAuthors(),
                DependencyGroups = DependencyGroups(nuspec),
                FileId = (await StoredFiles.InsertAsync(db, buffer)).Id,
                CreatedOn = DateTime.UtcNow,
            });
            // The new package, tags, authors and version are saved together here.
            await db.CommitAsync(cancellationToken);
        }, cancellationToken);
        return result;
    }

    /// <summary>
    /// Splits on the given separators, trims, drops empty pieces and removes repeats; a null value
    /// yields no names. E.g. "a, b;a" with space, comma and semicolon gives a and b.
    /// </summary>
    private static IEnumerable<string> Names(string? value, params char[] separators) =>
        (value ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct();

    /// <summary>
    /// Serializes each group as targetFramework plus a list of id and range pairs. A group for any
    /// framework gets a null framework, which JsonOptions omits. E.g. a net8.0 group needing Foo
    /// 1.0.0 or later becomes
    /// {"targetFramework":"net8.0","dependencies":[{"id":"Foo","range":"[1.0.0, )"}]}.
    /// </summary>
    private static string DependencyGroups(NuspecReader nuspec) => JsonSerializer.Serialize(nuspec.GetDependencyGroups().Select(g => new
    {
        targetFramework = g.TargetFramework.IsAny ? null : g.TargetFramework.GetShortFolderName(),
        dependencies = g.Packages.Select(d => new { id = d.Id, range = d.VersionRange.ToNormalizedString() }),
    }), JsonOptions);
}
