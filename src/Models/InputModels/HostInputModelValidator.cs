/*
 * Ensures a host form's name is unique among hosts. When another host already uses the name, it
 * reports a localized message that names the host entity.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class HostInputModelValidator : AbstractValidator<HostInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public HostInputModelValidator(DbContextInstance dbInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            RuleFor(x => x.Host.Name).Must((x, y) => UniqueName(x.Host.Name, x.Host.Id)).WithMessage(localizer["NameAlreadyExistsMessage", localizer["Host"]]);
        }

        private bool UniqueName(string name, int id)
        {
            // All hosts are loaded and matched in memory. The host's own Id is excluded, so
            // re-saving a host under its current name passes.
            var results = _db.Hosts.AsNoTracking().ToList().Where(t => t.Name == name && t.Id != id);
            if (results.Count() > 0)
            {
                return false;
            }

            return true;
        }
    }
}
