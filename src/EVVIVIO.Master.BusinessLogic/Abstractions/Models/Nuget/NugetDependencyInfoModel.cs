/*
 * Describes one NuGet package: its id, name, optional description, tags as a list and as a string,
 * and version strings. The collections start empty.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Nuget;

public class NugetDependencyInfoModel
{
    public long Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public List<string> Tags { get; set; } = [];

    public string? TagsAsString { get; set; }

    public string[] Versions { get; set; } = [];
}
