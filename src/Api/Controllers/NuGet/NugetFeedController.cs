/*
 * Serves the NuGet v3 feed: the service index, the version list and download of a package, and the
 * push. The index builds every resource URL from NugetFeedUrls.Base(Request), so clients follow
 * links back to the host they called. Reads go through IPackageContentService, whose null answers
 * become 404. A push hands the uploaded stream to IPackageIndexingService, and its result picks
 * 201 or 409. All routes share the class's authentication schemes and policy; reading needs Nugets
 * and pushing needs NugetDependencyCreate.
 */
using Master.Attributes;
using Master.UserAuth.Permissions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using NuGet.Versioning;
using EVVIVIO.Master.Common.Enums;
using EVVIVIO.Master.NuGetServer.Core.Services.Indexing;
using EVVIVIO.Master.NuGetServer.Services;
using EVVIVIO.Master.NuGetServer.Services.Content;

namespace Master.Api.Controllers.NuGet;

/// <summary>
/// The NuGet server API besides the registrations: the service index that NuGet clients start
/// from, the package content (flat container) and the push of a package.
/// </summary>
[ApiController]
[Route("/api/nuget/v3")]
[AuditDisplayName(Sections.Nugets)]
[Authorize(AuthenticationSchemes = "NugetBasicAuthentication, NuGetApiKeyAuthenticationScheme, Bearer, PersonalAccessTokenScheme"
                                 , Policy = "ApiOrHubTargetToken")]
public class NugetFeedController : ControllerBase
{
    private readonly IPackageContentService _content;
    private readonly IPackageIndexingService _indexing;

    public NugetFeedController(IPackageContentService content, IPackageIndexingService indexing)
    {
        _content = content;
        _indexing = indexing;
    }

    [HttpGet("index.json")]
    [PermissionAuthorize(PermissionEnum.Nugets)]
    public object ServiceIndex()
    {
        var baseUrl = NugetFeedUrls.Base(Request);
        // Builds one entry of the resources array. A dictionary is used because the keys "@id" and
        // "@type" cannot be C# member names.
        object Resource(string path, string type) => new Dictionary<string, string> { ["@id"] = baseUrl + path, ["@type"] = type };
        // "/package" (publish) and "/package/" (base address) differ only by the trailing slash
        // that clients append "{id}/..." to. The registration base is listed under both type names
        // so clients asking for either find the same URL.
        return new
        {
            version = "3.0.0",
            resources = new[]
            {
                Resource("/package", "PackagePublish/2.0.0"),
                Resource("/package/", "PackageBaseAddress/3.0.0"),
                Resource("/registration/", "RegistrationsBaseUrl"),
                Resource("/registration/", "RegistrationsBaseUrl/3.6.0"),
            },
        };
    }

    [HttpGet("package/{id}/index.json")]
    [PermissionAuthorize(PermissionEnum.Nugets)]
    public async Task<IActionResult> VersionsAsync(string id, CancellationToken cancellationToken)
    {
        var versions = await _content.GetPackageVersionsOrNullAsync(id, cancellationToken);
        // A null list means the id is unknown and answers 404; otherwise the body is {"versions":
        // [...]}.
        return versions == null ? NotFound() : Ok(new { versions });
    }

    [HttpGet("package/{id}/{version}/{fileName}")]
    [PermissionAuthorize(PermissionEnum.Nugets)]
    public async Task<IActionResult> DownloadAsync(string id, string version, string fileName, CancellationToken cancellationToken)
    {
        // For example "1.2.0-beta" with "x.nupkg" passes, while "latest" fails to parse and a
        // ".nuspec" name is refused, both as 404. Beyond its extension, fileName is not matched
        // against id or version.
        if (!NuGetVersion.TryParse(version, out var nugetVersion) || !fileName.EndsWith(".nupkg", StringComparison.OrdinalIgnoreCase))
        {
            return NotFound();
        }

        var stream = await _content.GetPackageContentStreamOrNullAsync(id, nugetVersion, cancellationToken);
        // FileStreamResult disposes the stream after writing it.
        return stream == null ? NotFound() : File(stream, "application/octet-stream");
    }

    /// <summary>
    /// The push of "dotnet nuget push": the .nupkg as the file of a multipart form.
    /// </summary>
    [HttpPut("package")]
    [DisableRequestSizeLimit]
    [PermissionAuthorize(PermissionEnum.NugetDependencyCreate)]
    public async Task<IActionResult> PushAsync(CancellationToken cancellationToken)
    {
        // A body that is not a form yields null and so 400. Only the first uploaded file is used.
        var file = Request.HasFormContentType ? (await Request.ReadFormAsync(cancellationToken)).Files.FirstOrDefault() : null;
        if (file == null)
        {
            return BadRequest("The package file is missing.");
        }

        try
        {
            // await using disposes the upload stream once indexing ends, whether or not it throws.
            await using var stream = file.OpenReadStream();
            var result = await _indexing.IndexAsync(stream, cancellationToken);
            // A duplicate id and version answers 409; every other result answers 201.
            return result == PackageIndexingResult.PackageAlreadyExists ? Conflict() : StatusCode(StatusCodes.Status201Created);
        }
        catch (InvalidDataException e)
        {
            // Only InvalidDataException becomes 400 with its message; other exceptions propagate.
            return BadRequest(e.Message);
        }
    }
}
