using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.ViewModels.Lists;

namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaProjects;

/// <summary>
/// A stored project as it is shown and edited, with its versions.
/// </summary>
public class ProjectModelEdit : IPrivateItemModel
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public long? AccessGroupId { get; set; }

    public string? AccessGroupName { get; set; }

    public bool IsPrivate { get; set; }

    public string CreatedBy { get; set; } = string.Empty;

    public ProjectVersionModel? ActiveVersion { get; set; }

    public List<ProjectVersionModel> ProjectVersions { get; set; } = [];

    /// <summary>
    /// Work definitions that run the project.
    /// </summary>
    public List<WorkDefinitionListItem> DependentWorkDefinitions { get; set; } = [];
}
