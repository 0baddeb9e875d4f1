/*
 * Holds one project template for its index page: its fields, an optional access group with select
 * options, a version list, one Version row, and two flags that disable updating and version
 * creation. The constructor that takes an RpaProjectTemplate fills only Id, Name and Description,
 * and builds Version from the template's ActiveVersion. TemplateType, AccessGroupId, the lists and
 * both flags keep their default values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ViewModels;

public sealed class ProjectTemplateViewModelIndex
{
    public long Id { get; set; }
    [Display(Name = "ProjectTemplate_Name")]
    public string Name { get; set; }
    [Display(Name = "Description")]
    public string Description { get; set; }
    [Display(Name = "ProjectTemplate_TemplateType")]
    public ProjectTemplateType TemplateType { get; set; }
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];
    public List<ProjectTemplateVersionViewModelTable> TemplateVersions { get; set; } = [];
    public ProjectTemplateVersionViewModelTable Version { get; set; }
    public bool IsUpdateDisabled { get; set; }
    public bool IsCreateVersionDisabled { get; set; }

    public ProjectTemplateViewModelIndex()
    { }
    
    public ProjectTemplateViewModelIndex(RpaProjectTemplate projectTemplate)
    {
        Id = projectTemplate.Id;
        Name = projectTemplate.Name;
        Description = projectTemplate.Description;
        // Passes false as the table row constructor's second argument; that constructor decides
        // what it controls.
        Version = new ProjectTemplateVersionViewModelTable(projectTemplate.ActiveVersion, false);
    }
}
