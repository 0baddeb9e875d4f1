/*
 * Applies to subscription updates the same rules the create validator applies: required, capped
 * name, optional capped description, and the observable entity consistency check.
 */
using FluentValidation;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Api.Validators
{
    public class EventSubscriptionUpdateRequestValidator : AbstractValidator<EventSubscriptionUpdateRequest>
    {
        public EventSubscriptionUpdateRequestValidator()
        {
            RuleFor(x => x.Name)
                .NotEmpty().WithMessage("Name is required")
                .MaximumLength(500).WithMessage("Name must not exceed 500 characters");

            RuleFor(x => x.Description)
                .MaximumLength(2000).WithMessage("Description must not exceed 2000 characters")
                .When(x => !string.IsNullOrEmpty(x.Description));

            // With no ObservableEntityId, fails only when the type is not Undefined and a status
            // is present; any non-empty id passes.
            RuleFor(x => x)
                .Must(x => string.IsNullOrEmpty(x.ObservableEntityId)
                    ? x.ObservableEntityType == ObservableEntityTypes.Undefined
                        || !x.ObservableEntityStatus.HasValue
                    : true)
                .WithMessage("Observable Entity shpold be defined");
        }
    }
}
