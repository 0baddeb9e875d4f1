/*
 * Form model for a data entry, with its dependent tasks and group choices.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class DataInputModel
    {
        public Data Data { get; set; }
        
        /// <summary>
        /// The validator reads this flag: when true, a SecureData entry may leave its value empty.
        /// </summary>
        public bool IsEdit { get; set; }
        public List<DependentTaskInputModel> DependentTasksData { get; set; }

        [Display(Name = "Groups")]
        public List<SelectListItem> GroupsList { get; set; }
        
        public List<string> SelectedGroups { get; set; }
    }
}
