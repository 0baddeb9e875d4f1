/*
 * Validates a project creation request with the same version and entry point checks used for
 * project versions, a required name, and an asynchronous access check for new projects that defers
 * to PrivateItemValidator with the injected current user. Because one rule is asynchronous, the
 * validator has to be run through ValidateAsync.
 */
using FluentValidation;
using Master.Resources;
using Master.Shared;
using Master.ViewModels;
using Microsoft.Extensions.Localization;
using NuGet.Versioning;
using EVVIVIO.Master.Common.Identity;
using EVVIVIO.Master.Common.Models;

namespace Master.Models.Validators
{
    public partial class ProjectViewModelCreateValidator : AbstractValidator<ProjectViewModelCreate>
    {
        /// <summary>
        /// The current user is captured at construction and read by the async rule each time it
        /// runs.
        /// </summary>
        private readonly IMasterUser _masterUser;

        [System.Text.RegularExpressions.GeneratedRegex("^.+\\.evvivio$")]
        private static partial global::System.Text.RegularExpressions.Regex EvvivioFileRegex();
        public ProjectViewModelCreateValidator(IStringLocalizer<SharedResource> localizer, IMasterUser masterUser)
        {
            _masterUser = masterUser;

            this.RuleFor(x => x)
                .Must(x => string.IsNullOrEmpty(x.Version) || NuGetVersion.TryParse(x.Version, out var result))
                .WithMessage(localizer["VersionValidationError"]);

            this.RuleFor(x => x)
                .Must(x => (!string.IsNullOrEmpty(x.Name)))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Project_Name"]]);

            this.RuleFor(x => x)
                .Must(x => (!string.IsNullOrEmpty(x.EntryPoint)))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Project_EntryPoint"]]);

            this.RuleFor(x => x)
                .Must(x => (!string.IsNullOrEmpty(x.EntryPoint)) && EvvivioFileRegex().IsMatch(x.EntryPoint))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Project_EntryPoint_Format"]]);

            // A nonzero Id skips the awaited check entirely, so only models with Id 0 consult
            // PrivateItemValidator. A false result there yields the
            // Project_IsPrivateOrAccessGroupRequired message.
            this.RuleFor(x => x)
                .MustAsync(async (x, cancellationToken) =>
                    x.Id != 0
                    || await PrivateItemValidator.ValidateAsync(_masterUser, x))
                .WithMessage(localizer["Project_IsPrivateOrAccessGroupRequired"]);
        }
    }
}
