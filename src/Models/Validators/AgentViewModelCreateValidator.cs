/*
 * Checks the agent creation form. Login and password are required only when WithCredential is set,
 * and at least one agent group must be selected.
 */
using FluentValidation;
using Master.Shared;
using Master.ViewModels.Agents;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators;

/// <summary>
/// Fluent validation rules for <see cref="AgentViewModelCreate"/>.
/// </summary>
public class AgentViewModelCreateValidator : AbstractValidator<AgentViewModelCreate>
{
    /// <summary>
    /// Creates a new instance of <see cref="AgentViewModelCreateValidator"/>.
    /// </summary>
    /// <param name="localizer">App localizer.</param>
    public AgentViewModelCreateValidator(IStringLocalizer<SharedResource> localizer)
    {
        // The predicate reads the whole model rather than the property value y. For example,
        // WithCredential false with an empty login passes.
        RuleFor(x => x.Login)
            .Must((x, y) => !x.WithCredential || !string.IsNullOrEmpty(x.Login))
            .WithMessage(localizer["Data_Value_RequiredErrorMessage"]!);

        RuleFor(x => x.Password)
            .Must((x, y) => !x.WithCredential || !string.IsNullOrEmpty(x.Password))
            .WithMessage(localizer["Data_Value_RequiredErrorMessage"]!);

        // An empty selection, Count 0, fails with the agent-group message.
        RuleFor(x => x.SelectedAgentGroupIds)
            .Must((x, y) => x.SelectedAgentGroupIds.Count > 0)
            .WithMessage(localizer["AgentGroup_RequiredErrorMessage"]!);
    }
}
