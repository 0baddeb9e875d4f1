using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using NuGet.Versioning;

namespace EVVIVIO.Master.Contracts.Requests.V2.Projects;

/// <summary>
/// A project version to upload, as a form with the package file.
/// </summary>
public class ProjectVersionCreateRequest
{
    [Required]
    public NuGetVersion Version { get; set; } = null!;

    public string? Description { get; set; }

    public string? EntryPoint { get; set; }

    public IFormFile? File { get; set; }
}
