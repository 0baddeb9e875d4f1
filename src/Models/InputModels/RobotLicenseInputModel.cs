/*
 * Form models for robot licenses. The base class carries the access group choice and an optional
 * uploaded license file; the create and batch models add a name or a series, and the edit model
 * stands alone without a file. RobotLicenseBatchInputModelValidator adds FluentValidation rules
 * for the batch start suffix.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Master.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.ViewModels.Abstractions;

namespace Master.Models.InputModels
{
    /// <summary>
    /// RobotLicenseEditModel repeats AccessGroupId and AccessGroupsList but does not inherit this
    /// class, so it does not implement IHasAccessGroupChoice.
    /// </summary>
    public class RobotLicenseInputModelBase : IHasAccessGroupChoice
    {
        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }

        /// <summary>
        /// Nullable and not Required, so a form without an upload still validates.
        /// </summary>
        [Display(Name = "LicenseFile")]
        
        [DataType(DataType.Upload)]
        public IFormFile? LicenseFile { get; set; }

        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> AccessGroupsList { get; set; } = new();
    }

    public class RobotLicenseCreateModel : RobotLicenseInputModelBase
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Name")]
        public string Name { get; set; }
    }

    public class RobotLicenseEditModel
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Name")]
        public string Name { get; set; }

        [Display(Name = "AccessGroup")]
        public long? AccessGroupId { get; set; }
        
        [Display(Name = "AccessGroupId")]
        public List<SelectListItem> AccessGroupsList { get; set; } = new();
    }

    public class RobotLicenseBatchInputModel : RobotLicenseInputModelBase
    {
        /// <summary>
        /// Серия роботлицензий
        /// </summary>
        [Required]
        [Display(Name = "Series")]
        public string Series { get; set; }
        /// <summary>
        /// Стартовый суффикс роботлицензий
        /// </summary>
        [Display(Name = "StartSuffix")]
        public int? StartSuffix { get; set; }
        /// <summary>
        /// Установить ли стартовый суффикс
        /// </summary>
        [Display(Name = "Set_StartSuffix")]
        public bool SetStartSuffix { get; set; }
    }

    public class RobotLicenseBatchInputModelValidator : AbstractValidator<RobotLicenseBatchInputModel>
    {
        public RobotLicenseBatchInputModelValidator(IStringLocalizer<SharedResource> localizer)
        {
            // A null StartSuffix passes this range check, because FluentValidation skips null
            // values here. Any set value outside 1 to 999, such as 0 or 1000, fails whatever
            // SetStartSuffix is.
            RuleFor(x => x.StartSuffix)
                .InclusiveBetween(1, 999)
                .WithMessage(localizer["StartSuffix_RangeError"]);

            // Makes the suffix required only when SetStartSuffix is true, so null is accepted with
            // the flag off. The message is formatted with the localized field name.
            RuleFor(x => x.StartSuffix)
                .NotEmpty()
                .When(x => x.SetStartSuffix)
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["StartSuffix"]]);
        }
    }
}
