/*
 * Details page model for a project: its fields, privacy flag and creator, the selected Version,
 * all ProjectVersions, dependent work definitions, access group options and an IsDisabled flag.
 * The lists and CreatedBy start non-null. Version, Name and Description start null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.ViewModels;

namespace Master.ViewModels;

public sealed class ProjectViewModelIndex : IPrivateItemModel
{
    public long Id { get; set; }
    [Display(Name = "Project_Name")]
    public string Name { get; set; }
    [Display(Name = "Description")]
    public string Description { get; set; }
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }
    public List<WorkDefinitionViewModelTable> DependedWorkDefinitions { get; set; } = [];
    public ProjectVersionViewModelTable Version { get; set; }
    public bool IsDisabled { get; set; }

    [Display(Name = "Private")]
    public bool IsPrivate { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];
    /// <summary>
    /// Starts empty, so a project with no versions yields an empty list rather than null.
    /// </summary>
    public List<ProjectVersionViewModelTable> ProjectVersions { get; set; } = [];
}
