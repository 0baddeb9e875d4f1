/*
 * Queue form model that wraps a queue view model and adds retry settings, strategy status choices
 * with their selections, and the access group choice required by IHasAccessGroupChoice.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Master.ViewModels.DataQueues;
using EVVIVIO.Master.Common.ViewModels.Abstractions;

namespace Master.Models.InputModels
{
    public class QueueInputModel : IHasAccessGroupChoice
    {
        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> AccessGroupsList { get; set; } = new List<SelectListItem>();
        /// <summary>
        /// The queue view model is created here, so Queue is never null on a new instance.
        /// </summary>
        public QueueInputModel()
        {
            Queue = new DataQueueViewModel();
        }

        public DataQueueViewModel Queue { get; set; }

        [Display(Name = "Queue_MaxRetries")]
        public int? MaxRetries { get; set; }

        [Display(Name = "Queue_RetryDelay")]
        public int? RetryDelay { get; set; }

        [Display(Name = "Queue_StrategyStatusesList")]
        public List<SelectListItem>? StrategyStatusesList { get; set; }
        public List<string>? SelectedStrategyStatuses { get; set; }

        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }
    }
}
