/*
 * Rejects a new warehouse setting whose path is already used by another stored setting of the same
 * type. The path rule checks the database asynchronously, so the validator must be run
 * asynchronously.
 */
using FluentValidation;
using Master.Shared;
using Master.ViewModels;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;

namespace Master.Models.Validators;

public class WarehouseSettingViewModelCreateValidator : AbstractValidator<WarehouseSettingViewModelCreate>
{
    private readonly IMasterDatabaseFactory _databaseFactory;

    public WarehouseSettingViewModelCreateValidator(IMasterDatabaseFactory databaseFactory,
        IStringLocalizer<SharedResource> localizer)
    {
        _databaseFactory = databaseFactory;

        RuleFor(x => x.Path)
            .MustAsync(async (x, _, _) => await PathIsUnique(x))
            .WithMessage(localizer["PathAlreadyExists"]);
    }

    private async Task<bool> PathIsUnique(WarehouseSettingViewModelCreate model)
    {
        // A match needs the same Type and the same Path, and excluding the model's own Id keeps a
        // record from clashing with itself.
        var exists = await _databaseFactory
            .HasAnyAsync<WarehouseSetting>(p => p.Type == model.Type
                                              && p.Path == model.Path
                                              && p.Id != model.Id);

        return !exists;
    }
}
