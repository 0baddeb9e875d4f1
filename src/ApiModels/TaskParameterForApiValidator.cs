using FluentValidation;

namespace Master.ApiModels;

/// <summary>
/// A task parameter must be named.
/// </summary>
public class TaskParameterForApiValidator : AbstractValidator<TaskParameterForApi>
{
    public TaskParameterForApiValidator()
    {
        RuleFor(p => p.Name).NotEmpty();
    }
}
