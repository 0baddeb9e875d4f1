using FluentValidation;
using Microsoft.Extensions.Localization;
using Master.Resources;
using Master.Shared;

namespace Master.Models.Validators;

public sealed class MailValidator : AbstractValidator<string>
{
    public MailValidator(IStringLocalizer<SharedResource> localizer)
    {
        RuleFor(x => x)
            .Cascade(CascadeMode.Stop)
            .NotEmpty()
            .NotNull()
            .Matches(@"^([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)((\.([a-zA-Z0-9_\-\.]+))+)$")
            .WithMessage(_ => localizer["IncorrectEmail"]);

        // Null or empty input passes here, so the first rule alone reports it.
        RuleFor(x => x)
            .Must(x => string.IsNullOrEmpty(x) || x.Length <= 100)
            .WithMessage(string.Format(ValidationMessages.MaxLengthAttribute, localizer["Email"], 100));
    }
}
