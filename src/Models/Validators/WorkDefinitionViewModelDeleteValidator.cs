/*
 * Declares a validator for the delete model that adds no rules.
 */
using FluentValidation;
using Master.ViewModels.WorkDefinitions;

namespace Master.Models.Validators;

public class WorkDefinitionViewModelDeleteValidator : AbstractValidator<WorkDefinitionViewModelDelete>
{
}
