/*
 * Form model pairing a schedule type with a selectable group list and the chosen group values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class ScheduleTypeInputModel
    {
        public ScheduleType ScheduleType { get; set; }

        [Display(Name = "Groups")]
        public List<SelectListItem> GroupsList { get; set; }

        public List<string> SelectedGroups { get; set; }
    }
}
