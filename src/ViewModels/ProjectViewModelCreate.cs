/*
 * Create form for a project. The name is required and at most 100 characters, the repository
 * upload is required, and the entry point is required and at most 255 characters. Description,
 * version and access group are optional. Through IPrivateItemModel and IHasAccessGroupChoice, code
 * written against those interfaces can handle its privacy flag and access group choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models;
using EVVIVIO.Master.Common.ViewModels.Abstractions;

namespace Master.ViewModels;

public sealed class ProjectViewModelCreate : IPrivateItemModel, IHasAccessGroupChoice
{
    public int Id { get; set; }
    
    [MaxLength(100)]
    [Required]
    [Display(Name = "Project_Name")]
    public string Name { get; set; }
    
    [Display(Name = "Description")]
    public string Description { get; set; }
    
    [Display(Name = "AccessGroup")]
    public long? AccessGroupId { get; set; }
    
    [Display(Name = "Private")]
    public bool IsPrivate { get; set; }
    
    [DataType(DataType.Upload)]
    [Required]
    [Display(Name = "Project_ProjectRepository")]
    public IFormFile ProjectRepository { get; set; }
    
    [MaxLength(255)]
    [Required]
    [Display(Name = "Project_EntryPoint")]
    public string EntryPoint { get; set; }
    
    [Display(Name = "Version")]
    public string Version { get; set; }
    /// <summary>
    /// Carries no form attributes; CreatedBy starts as an empty string, not null.
    /// </summary>
    public DateTime LastEditDate { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    
    [Display(Name = "AccessGroupId")]
    public List<SelectListItem> AccessGroupsList { get; set; } = [];
}
