/*
 * Validates an RpaParameterViewModel with FluentValidation rules that the constructor registers
 * once per validator instance. The synchronous rules check required values by data type and reject
 * duplicate agent ids in AgentParameterList. Two async rules call the injected services: the
 * encryption service checks credential freshness for Password and Credential types, and the agents
 * service checks that agents are available whenever agent entries exist. Both async checks go
 * through private helpers that read the stored service fields, so those fields are assigned before
 * any rule is registered or run.
 */
using FluentValidation;
using Master.Controllers;
using Master.ViewModels.Data;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;

namespace Master.Models.Validators.RpaParameters;

public class RpaParameterViewModelValidator : AbstractValidator<RpaParameterViewModel>
{
    private readonly IEncryptionService _encryptionService;
    private readonly IAgentsService _agentsService;

    public RpaParameterViewModelValidator(IEncryptionService encryptionService, IAgentsService agentsService, IStringLocalizer<RpaParametersController> localizer)
    {
        _encryptionService = encryptionService;
        _agentsService = agentsService;

        // Compares the count of agent entries with the count of distinct AgentId values: entries
        // with ids 3, 3 and 7 give 3 against 2, so the model fails.
        RuleFor(x => x)
            .Must(x => x
                .AgentParameterList.Count == x.AgentParameterList.DistinctBy(d => d.AgentId).Count())
                .WithMessage(localizer["AgentDataHaveDuplicates"]);
        
        // The rule is attached to Key but ignores the key value and all lambda arguments; it only
        // asks whether the stored credential info is up to date.
        RuleFor(x => x.Key)
            .MustAsync(async (x, y, c) => await CheckCredentialInfoAsync())
            .When(x => x.Type is DataType.Password or DataType.Credential)
            .WithMessage(localizer["CredentialInfoIsNotUpToDate"]);

        RuleForEach(x => x.AgentParameterList)
            .Must(x => !string.IsNullOrEmpty(x.Value))
            .When(x => x.Type is DataType.String or DataType.Integer)
            .WithMessage(_ => localizer["Data_Value_RequiredErrorMessage"]);

        // Passes when the agents service returns at least one available agent; the rule is skipped
        // when no agent entries are given.
        RuleFor(x => x)
            .MustAsync(async (x, y, c) => await CheckAvailableAgentsAsync())
            .When(x => x.AgentParameterList.Count > 0)
            .WithMessage(localizer["NoAgentsAvailable"]);

        // Formats the shared required-field message with the localized Value label once, and the
        // Value and AuthLogin rules below reuse it.
        var requiredErrorMessage = string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["Value"]);

        RuleFor(x => x.Value)
            .NotEmpty()
            .When(x => x.Type == DataType.String || x.Type == DataType.Integer || x.Type == DataType.Password)
            .WithMessage(requiredErrorMessage);

        RuleFor(x => x.AuthLogin)
            .NotEmpty()
            .When(x => x.Type == DataType.Credential)
            .WithMessage(requiredErrorMessage);

        // Per-entry login check for Credential parameters; its message names the agent login field
        // instead of Value.
        RuleForEach(x => x.AgentParameterList)
            .Must(x => !string.IsNullOrEmpty(x.AuthLogin))
            .When(x => x.Type == DataType.Credential)
            .WithMessage(_ => string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["AgentLogin"]));
    }

    private async Task<bool> CheckCredentialInfoAsync()
    {
        return await _encryptionService.CredentialInfoIsUpToDate();
    }

    private async Task<bool> CheckAvailableAgentsAsync()
    {
        return (await _agentsService.GetAvailableAgentsAsync()).Length != 0;
    }
}
