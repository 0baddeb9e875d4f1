/*
 * Checks a new project version request with three independent whole-object rules: an optional
 * version string, a required entry point, and an entry point that must match the .evvivio suffix
 * pattern below.
 */
using FluentValidation;
using Master.Resources;
using Master.Shared;
using Master.ViewModels;
using Microsoft.Extensions.Localization;
using NuGet.Versioning;

namespace Master.Models.Validators
{
    public partial class ProjectVersionViewModelCreateValidator : AbstractValidator<ProjectVersionViewModelCreate>
    {
        /// <summary>
        /// Matches any name with at least one character before a ".evvivio" suffix,
        /// case-sensitive, so "a.evvivio" passes while ".evvivio" and "a.EVVIVIO" fail.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("^.+\\.evvivio$")]
        private static partial global::System.Text.RegularExpressions.Regex EvvivioFileRegex();
        public ProjectVersionViewModelCreateValidator(IStringLocalizer<SharedResource> localizer)
        {
            // A null or empty version skips parsing, so "1.2.3" passes, "abc" fails and a blank
            // value passes.
            this.RuleFor(x => x)
                .Must(x => string.IsNullOrEmpty(x.Version) || NuGetVersion.TryParse(x.Version, out var result))
                .WithMessage(localizer["VersionValidationError"]);

            this.RuleFor(x => x)
                .Must(x => (!string.IsNullOrEmpty(x.EntryPoint)))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Project_EntryPoint"]]);

            // An empty entry point fails both this rule and the one above, so one blank field
            // yields two messages; "main.txt" fails only this rule.
            this.RuleFor(x => x)
                .Must(x => (!string.IsNullOrEmpty(x.EntryPoint)) && EvvivioFileRegex().IsMatch(x.EntryPoint))
                .WithMessage(localizer["FieldIsRequiredMessage", localizer["Project_EntryPoint_Format"]]);
        }
    }
}
