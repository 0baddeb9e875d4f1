using Microsoft.AspNetCore.Http;

namespace EVVIVIO.Master.NuGetServer.Services;

/// <summary>
/// The addresses of the NuGet feed (/api/nuget/v3): absolute for the request's host, lower-case
/// ids and versions as NuGet clients ask for them.
/// </summary>
public static class NugetFeedUrls
{
    public static string Base(HttpRequest? request) =>
        (request == null ? string.Empty : $"{request.Scheme}://{request.Host}{request.PathBase}") + "/api/nuget/v3";

    public static string RegistrationIndex(HttpRequest? request, string id) => $"{Base(request)}/registration/{id.ToLowerInvariant()}/index.json";

    public static string RegistrationLeaf(HttpRequest? request, string id, string version) =>
        $"{Base(request)}/registration/{id.ToLowerInvariant()}/{version.ToLowerInvariant()}.json";

    public static string PackageContent(HttpRequest? request, string id, string version)
    {
        string lowerId = id.ToLowerInvariant(), lowerVersion = version.ToLowerInvariant();
        return $"{Base(request)}/package/{lowerId}/{lowerVersion}/{lowerId}.{lowerVersion}.nupkg";
    }
}
