/*
 * Form model for a project. It carries the project, an uploaded repository as bytes with its entry
 * point, version details, group choices, user-name lookups and dependent tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class ProjectInputModel
    {
        public Project Project { get; set; }

        [Display(Name = "Project_ProjectRepository")]
        public byte[] ProjectRepository { get; set; }

        [Display(Name = "Project_EntryPoint")]
        public string EntryPoint { get; set; }

        [Display(Name = "SelectedActiveVersionId")]
        public int SelectedActiveVersionId { get; set; }

        /// <summary>
        /// Shares the "Version" display label with the Version property below.
        /// </summary>
        [Display(Name = "Version")]
        public string CreatedVersion { get; set; }
        
        public DateTime VersionCreationDate { get; set; }

        [Display(Name = "Version")]
        public string Version { get; set; }
        
        [Display(Name = "Author")]
        public string Author { get; set; }
        
        /// <summary>
        /// The project validator parses the Value of each item whose Selected is true into a group
        /// id.
        /// </summary>
        [Display(Name = "Groups")]
        public List<SelectListItem> GroupsList { get; set; }
        
        public List<string> SelectedGroups { get; set; }

        public bool IsDisabled { get; set; }

        public Dictionary<string, string> UserNamesByIdsDictionary { get; set; }
        public List<DependentTaskInputModel> DependentTasksData { get; set; }
    }
}
