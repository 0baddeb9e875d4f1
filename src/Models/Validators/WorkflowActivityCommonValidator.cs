/*
 * Requires a non-empty activity name with a fixed English message and attaches an inheritance
 * validator that has no subtype validators registered.
 */
using FluentValidation;
using Master.Store.WorkflowCanvasUseCase.Models;

namespace Master.Models.Validators;

public sealed class WorkflowActivityCommonValidator : AbstractValidator<ActivityState>
{
    public WorkflowActivityCommonValidator()
    {
        RuleFor(x=>x.Name)
            .NotEmpty()
            .WithMessage("Name is required");

        RuleFor(x=>x)
            .SetInheritanceValidator(v=>{});
    }
}
