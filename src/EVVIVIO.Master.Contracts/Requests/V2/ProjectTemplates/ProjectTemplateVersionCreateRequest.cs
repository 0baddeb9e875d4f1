using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using NuGet.Versioning;

namespace EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

/// <summary>
/// A project template version to upload, as a form with the template file.
/// </summary>
public class ProjectTemplateVersionCreateRequest
{
    [Required]
    public NuGetVersion Version { get; set; } = null!;

    public string? Description { get; set; }

    public IFormFile? File { get; set; }
}
