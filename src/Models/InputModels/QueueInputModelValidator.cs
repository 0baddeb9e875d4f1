/*
 * Validates a queue form. The name must be unique among queues, and the time, retry and SLA values
 * must not be negative, each failing with a localized message.
 */
using System.Linq;
using FluentValidation;
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

namespace Master.Models.InputModels
{
    public class QueueInputModelValidator : AbstractValidator<QueueInputModel>
    {
        private readonly RobotizationDbContextBase _db;

        public QueueInputModelValidator(DbContextInstance dbInstance, IStringLocalizer<SharedResource> localizer)
        {
            _db = dbInstance.GetRobotizationDbContext();
            RuleFor(x => x.Queue.Name).Must((x, y) => UniqueName(x.Queue.Name, x.Queue.Id)).WithMessage(localizer["NameAlreadyExistsMessage", localizer["Queue"]]);
            RuleFor(x => x.Queue.MaxProcessingTime).Must((x, y) => y >= 0).WithMessage(localizer["ValueShouldNotBeBelowZero"]);
            RuleFor(x => x.Queue.MaxExecutionTime).Must((x, y) => y >= 0).WithMessage(localizer["ValueShouldNotBeBelowZero"]);
            // MaxRetries, RetryDelay and SlaTotal may be null and then pass. MaxProcessingTime and
            // MaxExecutionTime are compared to zero directly.
            RuleFor(x => x.MaxRetries).Must((x, y) => y == null || y >= 0).WithMessage(localizer["ValueShouldNotBeBelowZero"]);
            RuleFor(x => x.RetryDelay).Must((x, y) => y == null || y >= 0).WithMessage(localizer["ValueShouldNotBeBelowZero"]);
            RuleFor(x => x.Queue.SlaTotal).Must((x, y) => y == null || y >= 0).WithMessage(localizer["ValueShouldNotBeBelowZero"]);
        }
        
        private bool UniqueName(string name, int id)
        {
            // Unlike the other validators, this counts matches inside the query instead of loading
            // every row. Example: a name held by queue 5 fails for queue 7 but passes when queue 5
            // is edited.
            var results = _db.Queues.AsNoTracking().Count(c => c.Name == name && c.Id != id);
            if (results > 0)
            {
                return false;
            }

            return true;
        }
    }
}
