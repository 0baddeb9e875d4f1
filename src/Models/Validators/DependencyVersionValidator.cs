/*
 * Rejects a dependency version whose version string is already recorded for the same dependency,
 * querying the database asynchronously through the injected factory.
 */
using FluentValidation;
using Master.Shared;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.BusinessLogic.Abstractions.Models.Dependencies;

namespace Master.Models.Validators
{
    public class DependencyVersionValidator : AbstractValidator<DependencyVersionModelNew>
    {
        private readonly IMasterDatabaseFactory _db;

        public DependencyVersionValidator(IMasterDatabaseFactory db, IStringLocalizer<SharedResource> localizer)
        {
            _db = db;
            
            RuleFor(x => x.Version)
                .MustAsync(async (x, _, _) => await VersionIsUniqueAsync(x))
                .WithMessage(localizer["VersionAlreadyExists", localizer["Dependency"]]);
        }
        
        /// <summary>
        /// A clash needs both fields to match: version "1.0" for dependency 3 fails if dependency 3
        /// already has "1.0", but passes when only dependency 4 has it.
        /// </summary>
        private async Task<bool> VersionIsUniqueAsync(DependencyVersionModelNew model)
        {
            return !await _db.HasAnyAsync<DependencyVersion>(p => 
                p.DependencyId == model.DependencyId
                && p.Version == model.Version);
        }
    }
}
