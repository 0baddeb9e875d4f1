/*
 * Carries the form input for creating a work queue, plus option lists for type, access group and
 * robot licenses. Validation casts ViewData out of the validation context's Items under "ViewData"
 * and a localizer out of it under "ViewLocalizer", so both must be stored there before it runs.
 */
using Master.ViewModels.Common;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using EVVIVIO.Master.Common.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.WorkQueues
{
    public class WorkQueueViewModelCreate : IValidatableObject
    {
        public WorkQueueViewModelCreate()
        {
            // Both option lists start empty so a view can enumerate them even if neither is
            // filled.
            AccessGroupsList = new List<SelectListItem>();
            RobotLicensesSelectList = new List<SelectListItem>();
        }
        public string Name { get; set; }
        public string Description { get; set; }
        public WorkQueueType Type { get; set; }

        /// <summary>
        /// Rebuilt on each read from every WorkQueueType value; having no setter, it cannot be
        /// bound.
        /// </summary>
        public IEnumerable<WorkQueueType> TypesSelectList => Enum.GetValues(typeof(WorkQueueType)).Cast<WorkQueueType>();
        public long? AccessGroupId { get; set; }

        public IEnumerable<SelectListItem> AccessGroupsList { get; set; }
        public IEnumerable<SelectListItem> RobotLicensesSelectList { get; set; }

        public List<long> RobotLicensesIds { get; set; }


        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var sharedResource = (ViewDataDictionary)validationContext.Items["ViewData"];

            var _localizer = (Microsoft.AspNetCore.Mvc.Localization.IViewLocalizer)sharedResource["ViewLocalizer"];

            // Null covers a post with no license ids; the localized error is tied to
            // RobotLicensesIds so it appears beside that field.
            if (RobotLicensesIds is null || RobotLicensesIds.Count == 0)
            {
                yield return new ValidationResult(
                _localizer["Queue_RobotLicencesRequired"].Value,
                new[] { nameof(RobotLicensesIds) }
            );
            }
        }

    }
}
