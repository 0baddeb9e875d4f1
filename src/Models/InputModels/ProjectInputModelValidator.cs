/*
 * Validates a project form. The name must not be taken by another project, and the project plus
 * its selected group ids must pass Project.Validate against the database.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class ProjectInputModelValidator : AbstractValidator<ProjectInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public ProjectInputModelValidator(DbContextInstance dbInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            RuleFor(x => x.Project.Name).Must((x, y) => UniqueName(x.Project.Name, x.Project.Id)).WithMessage(localizer["NameAlreadyExistsMessage", localizer["Project"]]);

            // The whole model is the rule target because the check needs both Project and
            // GroupsList. A null GroupsList passes null to Validate, and each selected Value must
            // parse as an int or int.Parse throws.
            RuleFor(x => x)
                .Must(m => m.Project.Validate(_db, m.GroupsList?.Where(w => w.Selected).Select(s => int.Parse(s.Value)).ToList()))
                .WithMessage(localizer["GroupConstraintViolationErrorMessage"]);
        }

        private bool UniqueName(string name, int id)
        {
            // The own Id is excluded so an edit keeping its name passes; all projects are loaded
            // first.
            var results = _db.Projects.AsNoTracking().ToList().Where(t => t.Name == name && t.Id != id);
            if (results.Count() > 0)
            {
                return false;
            }

            return true;
        }
    }
}
