/*
 * Carries work queue data between forms and views: the base model binds name, description, type,
 * robot licenses and access group, while the delete model carries only id, name, description and
 * type. The create and edit subclasses add no members.
 */
using Master.ViewModels.WorkDefinitions;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Models.Interfaces;
using EVVIVIO.Master.Common.ViewModels.Abstractions;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.WorkQueues
{
    public class WorkQueueViewModel : IRestrictedEntity, IHasAccessGroupChoice
    {
        public long Id { get; set; }

        [Required]
        [Display(Name = "Name")]
        public string Name { get; set; }

        [Display(Name = "Description")]
        public string Description { get; set; }

        [Display(Name = "Type")]
        public WorkQueueType Type { get; set; }

        public SelectList? RobotLicensesSelectList { get; set; }

        /// <summary>
        /// Starts as an empty list, so a queue with no licenses reads as empty rather than null.
        /// </summary>
        [Display(Name = "RobotLicenses")]
        public List<long> RobotLicensesIds { get; set; } = new List<long>();

        /// <summary>
        /// Null means no access group is chosen; null! only silences a nullability warning, and the
        /// value stays null.
        /// </summary>
        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; } = null!;
        public List<SelectListItem> AccessGroupsList { get; set; } = new List<SelectListItem>();

        public List<WorkQueueType> TypesSelectList
        {
            get
            {
                return ListWorkQueueTypesAsSelect();
            }
        }

        static List<WorkQueueType> ListWorkQueueTypesAsSelect()
        {
            // Rebuilt on every read from all WorkQueueType values except WorkQueueType.Null, so
            // Null is never offered as a choice.
            return Enum.GetValues(typeof(WorkQueueType)).Cast<WorkQueueType>().Where(p => p != WorkQueueType.Null)
                .ToList();
        }
    }

    public class WorkQueueViewModelCreate : WorkQueueViewModel
    {
    }

    public class WorkQueueViewModelEdit : WorkQueueViewModel
    {
    }
    public class WorkQueueViewModelDelete
    {
        public long Id { get; set; }

        [Display(Name = "Name")]
        public string Name { get; set; }

        [Display(Name = "Description")]
        public string Description { get; set; }

        [Display(Name = "Type")]
        public WorkQueueType Type { get; set; }

    }
}
