/*
 * Validates a task parameter request: the array must be present, and each element is checked by
 * the per-parameter validator.
 */
using FluentValidation;
using Master.ApiModels;

namespace Master.Models.ApiModels.Tasks.Request;

public class TaskParametersRequestValidator : AbstractValidator<TaskParametersRequest>
{
    public TaskParametersRequestValidator()
    {
        RuleFor(request => request.Parameters).NotNull();
        RuleForEach(Request => Request.Parameters).SetValidator(new TaskParameterForApiValidator());
    }
}
