/*
 * Validates a role's name: it must be non-empty and must contain no character from
 * ForbiddenRoleNameChars, and the second rule's message lists the offending characters.
 */
using FluentValidation;
using Master.Models.InputModels;
using Master.Resources;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public class RoleInputModelValidator : AbstractValidator<RoleInputModel>
    {
        // Validate that role name does not contain commas
        private static readonly char[] ForbiddenRoleNameChars = new[] { ',' };

        public RoleInputModelValidator(IStringLocalizer<SharedResource> localizer)
        {
            this.RuleFor(x => x.Role.Name)
                .NotEmpty()
                .WithMessage(string.Format(ValidationMessages.RequiredAttribute, localizer["Name"]));

            // The When guard skips null or empty names and leaves them to the NotEmpty rule, which
            // also keeps Any from running on null.
            this.RuleFor(x => x.Role.Name)
                .Must(name => !name.Any(c => ForbiddenRoleNameChars.Contains(c)))
                .When(x => !string.IsNullOrEmpty(x.Role.Name))
                .WithMessage(x =>
                {
                    // Distinct collapses repeats, so "a,b,c" yields a single comma, which is
                    // quoted and placed in the localized message's first format slot.
                    var invalidChars = x.Role.Name.Where(c => ForbiddenRoleNameChars.Contains(c)).Distinct().ToList();
                    var invalidCharsString = string.Join(" ", invalidChars.Select(c => $"\"{c}\""));
                    return string.Format(localizer["RoleNameInvalidCharactersError"].Value, invalidCharsString);
                });
        }
    }
}
