/*
 * Validates a new RPA parameter by merging the shared rules of RpaParameterViewModelValidator with
 * rules that apply only on creation. The key must not already exist on any stored RpaParameter,
 * which is checked asynchronously through the database factory. For credential parameters, a
 * password is required on the parameter itself and on every agent entry. Error messages come from
 * the controller's string localizer.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.RpaParameters;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using EVVIVIO.Master.Common.Services.Abstractions;
using System;
using System.Threading.Tasks;
using Master.Controllers;
using Master.Models.Validators.RpaParameters;
using Master.Services.Extensions;
using Master.ViewModels.Data;

namespace Master.Models.Validators.RpaParameters;

public sealed class RpaParameterViewModelCreateValidator: AbstractValidator<RpaParameterViewModelCreate>
{
    private readonly IMasterDatabaseFactory _databaseFactory;
    public RpaParameterViewModelCreateValidator(
        IMasterDatabaseFactory databaseFactory,
        IEncryptionService encryptionService,
        IAgentsService agentsService,
        IStringLocalizer<RpaParametersController> localizer)
    {
        _databaseFactory = databaseFactory;

        Include(new RpaParameterViewModelValidator(encryptionService, agentsService, localizer));

        // Passes when no stored RpaParameter has the same Key. The helper returns the negation of
        // the existence query, so true means the key is free.
        RuleFor(x => x.Key).MustAsync((x, y, c) => CheckIfKeyIsNotUniqAsync(x.Key))
                           .WithMessage(localizer["DataKeyAlreadyExistsMessage"]);

        RuleFor(x => x.AuthPassword)
            .NotEmpty()
            .When(x => x.Type == DataType.Credential)
            .WithMessage(string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["Password"]));

        // The When condition reads the parent model's Type, so agent entries are checked only for
        // credential parameters.
        RuleForEach(x => x.AgentParameterList)
            .Must(x => !string.IsNullOrEmpty(x.AuthPassword))
            .When(x => x.Type == DataType.Credential)
            .WithMessage(x => string.Format(localizer["Data_Value_RequiredErrorMessage"], localizer["AgentPassword"]));
    }

    private async Task<bool> CheckIfKeyIsNotUniqAsync(string key)
    {
        var hasKey = await _databaseFactory.HasAnyAsync<RpaParameter>(p => p.Key == key);

        return !hasKey;
    }
}
