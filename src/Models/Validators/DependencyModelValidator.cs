/*
 * Rejects a new or edited dependency whose name another dependency already uses, checked
 * asynchronously against the database through the injected factory.
 */
using FluentValidation;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;
using Master.Shared;
using Microsoft.Extensions.Localization;

namespace Master.Models.Validators
{
    public class DependencyModelValidator : AbstractValidator<DependencyModelNew>
    {
        private readonly IMasterDatabaseFactory _databaseFactory;

        public DependencyModelValidator(IMasterDatabaseFactory databaseFactory, IStringLocalizer<SharedResource> localizer)
        {
            _databaseFactory = databaseFactory;

            RuleFor(x => x.Name)
                .MustAsync(async (x, _, c) => await DependencyNameIsUnique(x))
                .WithMessage(localizer["NameAlreadyExistsMessage", localizer["Dependency"]]);
        }

        /// <summary>
        /// Returns true when no stored dependency has the same name and a different Id, so resaving
        /// a dependency under its own name passes. For example, Id 5 named "X" passes when only Id
        /// 5 holds "X", while Id 6 named "X" fails.
        /// </summary>
        private async Task<bool> DependencyNameIsUnique(DependencyModelNew model)
        {
            return !(await _databaseFactory.HasAnyAsync<Dependency>(p =>
                p.Name == model.Name
                && p.Id != model.Id));
        }
    }
}
