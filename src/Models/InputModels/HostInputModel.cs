/*
 * Form model for one host, with its related agents and the access-group choices and selections.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using EVVIVIO.Master.Common.Models.Entities;
using System.ComponentModel.DataAnnotations;

namespace Master.Models.InputModels
{
    public class HostInputModel
    {
        /// <summary>
        /// Each new instance starts with a host that holds a fresh random Guid.
        /// </summary>
        public Host Host { get; set; }= new Host(Guid.NewGuid());
        public List<Agent> RelatedAgents { get; set; }

        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> GroupsList { get; set; } = new List<SelectListItem>();
        public List<string>? SelectedGroups { get; set; }
        public List<string>? CurrentUserGroups { get; set; }
        public bool IsDisabled { get; set; }
    }
}
