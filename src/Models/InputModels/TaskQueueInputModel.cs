/*
 * Form model for a task queue, with the chosen robot license ids and their select list, plus a
 * group list and the selected group values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class TaskQueueInputModel
    {
        public TaskQueue TaskQueue { get; set; }

        [Display(Name = "RobotLicenses")]
        public List<int> RobotLicensesIds { get; set; }

        public SelectList RobotLicensesSelectList { get; set; }

        [Display(Name = "Groups")]
        public List<SelectListItem> GroupsList { get; set; }

        public List<string> SelectedGroups { get; set; }
    }
}
