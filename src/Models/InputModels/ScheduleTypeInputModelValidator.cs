/*
 * Rejects a schedule type form whose name is already used by another schedule type, with a
 * localized message naming the entity.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class ScheduleTypeInputModelValidator : AbstractValidator<ScheduleTypeInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public ScheduleTypeInputModelValidator(DbContextInstance dbContextInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            RuleFor(x => x.ScheduleType.Name).Must((x, y) => UniqueName(x.ScheduleType.Name, x.ScheduleType.Id)).WithMessage(localizer["NameAlreadyExistsMessage", localizer["Scheduler_ScheduleType"]]);
        }

        private bool UniqueName(string name, int id)
        {
            // All schedule types are loaded untracked and filtered in memory. Example: name
            // "Daily" held by Id 3 fails for Id 4 but passes for Id 3.
            var results = _db.ScheduleTypes.AsNoTracking().ToList().Where(t => t.Name == name && t.Id != id);
            if (results.Count() > 0)
            {
                return false;
            }

            return true;
        }
    }
}
