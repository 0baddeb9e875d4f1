using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using NuGet.Versioning;

namespace EVVIVIO.Master.Contracts.Requests.V2.Projects;

/// <summary>
/// A project to create with its first version, uploaded as a form with the package file.
/// </summary>
public class ProjectCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    [Required]
    public NuGetVersion VersionNumber { get; set; } = null!;

    public string? VersionEntryPoint { get; set; }

    public IFormFile? File { get; set; }
}
