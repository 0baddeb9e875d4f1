using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using NuGet.Versioning;

namespace EVVIVIO.Master.Contracts.Requests.V2.ProjectTemplates;

/// <summary>
/// A project template to create with its first version, uploaded as a form with the template file;
/// the template type is a ProjectTemplateType name.
/// </summary>
public class ProjectTemplateCreateRequest
{
    [Required]
    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    [Required]
    public string TemplateType { get; set; } = null!;

    public long? AccessGroupId { get; set; }

    [Required]
    public NuGetVersion VersionNumber { get; set; } = null!;

    public string? VersionFileName { get; set; }

    public IFormFile? File { get; set; }
}
