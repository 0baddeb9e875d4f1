/*
 * Validates an agent form with FluentValidation against the robotization database. The agent's
 * name must not belong to another agent, and the agent together with its selected group ids must
 * pass the agent's own Validate check. Both rules share one context taken from the injected
 * instance.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class AgentInputModelValidator : AbstractValidator<AgentInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public AgentInputModelValidator(DbContextInstance dbInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            RuleFor(x => x.Agent.Name).Must((x, y) => UniqueName(x.Agent.Name, x.Agent.Id)).WithMessage(localizer["NameAlreadyExistsMessage", localizer["Agent"]]);

            // Group ids come from the selected items' Value via int.Parse, so a non-numeric value
            // throws. A null GroupsList hands null to Validate.
            RuleFor(x => x)
                .Must(m => m.Agent.Validate(_db, m.GroupsList?.Where(w => w.Selected).Select(s => int.Parse(s.Value)).ToList()))
                .WithMessage(localizer["GroupConstraintViolationErrorMessage"]);
        }

        private bool UniqueName(string name, int id)
        {
            // Loads every agent, then filters in memory. The agent's own Id is excluded, so an
            // edit keeping its name passes.
            var results = _db.Agents.AsNoTracking().ToList().Where(t => t.Name == name && t.Id != id);
            if (results.Count() > 0)
            {
                return false;
            }

            return true;
        }
    }
}
