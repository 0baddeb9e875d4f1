/*
 * Validates a data queue create model with FluentValidation. The name must not be blank and must
 * not belong to another queue. The time and retry numbers, and the SLA total when it is given, may
 * not be negative. Messages come from the shared localizer. The uniqueness check queries the
 * database asynchronously through the injected factory, so the validator needs FluentValidation's
 * async validation path.
 */
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.DataQueues;
using FluentValidation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using Master.Shared;

namespace Master.Models.InputModels;

public class DataQueueModelCreateValidator : AbstractValidator<DataQueueModelCreate>
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public DataQueueModelCreateValidator(IMasterDatabaseFactory databaseFactory, IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;

        RuleFor(x => x.Name)
            .Must((x, y) => !string.IsNullOrWhiteSpace(x.Name))
            .WithMessage(localizer["FieldRequiredErrorMessage", localizer["Name"]!]);

        // This is a separate rule chain from the blank check, so both rules run and both can
        // report an error.
        RuleFor(x => x.Name)
            .MustAsync((x, _, _) => DataQueueNameIsUnique(x))
            .WithMessage(localizer["NameAlreadyExistsMessage", localizer["Queue"]!]);

        RuleFor(x => x.MaxProcessingTime)
            .Must((x, y) => y >= 0)
            .WithMessage(localizer["ValueShouldNotBeBelowZero"]);

        RuleFor(x => x.MaxExecutionTime)
            .Must((x, y) => y >= 0)
            .WithMessage(localizer["ValueShouldNotBeBelowZero"]);

        RuleFor(x => x.MaxRetries)
            .Must((x, y) => y >= 0)
            .WithMessage(localizer["ValueShouldNotBeBelowZero"]);

        RuleFor(x => x.RetryDelay)
            .Must((x, y) => y >= 0)
            .WithMessage(localizer["ValueShouldNotBeBelowZero"]);

        // SlaTotal is nullable: null passes, and so do zero and positive values.
        RuleFor(x => x.SlaTotal)
            .Must((x, y) => y == null || y >= 0)
            .WithMessage(localizer["ValueShouldNotBeBelowZero"]);
    }

    /// <summary>
    /// Returns true when no DataQueue has the same name under a different Id. For example, when
    /// queue 5 is named A, it passes if queue 5 is the only queue named A.
    /// </summary>
    private async Task<bool> DataQueueNameIsUnique(DataQueueModelCreate model) =>
        !await _databaseFactory.HasAnyAsync<DataQueue>(p => p.Name == model.Name && p.Id != model.Id);
}
