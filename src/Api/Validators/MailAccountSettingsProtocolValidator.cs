/*
 * Validates a protocol's connection settings. The protocol must be a named value other than None,
 * the host is required and limited to 50 characters, and the port must fall within a positive
 * range.
 */
using System;
using FluentValidation;
using Master.Resources;
using Microsoft.AspNetCore.Mvc.Localization;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Contracts.Models;
using EVVIVIO.Master.Contracts.Models.Enums;

namespace Master.Api.Validators
{
    public sealed class MailAccountSettingsProtocolValidator : AbstractValidator<MailProtocolApiModel>
    {
        public MailAccountSettingsProtocolValidator(IStringLocalizer<Shared.SharedResource> localizer)
        {
            RuleFor(x => x.Protocol).Must((x) => x != MailProtocols.None).WithMessage(localizer["FieldHasInvalidValue", localizer["Protocol"]]);
            // Catches numeric values cast to the enum that match no named member. None is a named
            // member, so the rule above is needed to reject it separately.
            RuleFor(x => x.Protocol).Must(Enum.IsDefined).WithMessage(localizer["FieldHasInvalidValue", localizer["Protocol"]]);
            RuleFor(x => x.Host).Must((x) => !string.IsNullOrEmpty(x)).WithMessage(localizer["FieldIsRequiredMessage", localizer["Host"]]);
            RuleFor(x => x.Host).Must(x => string.IsNullOrEmpty(x) || (x.Length <= 50)).WithMessage(String.Format(ValidationMessages.MaxLengthAttribute, localizer["Host"], 50));
            // No WithMessage is set here, so FluentValidation's default message is used.
            RuleFor(x => x.Port).Must(x => x > 0 && x < 65535);
        }
    }
}
