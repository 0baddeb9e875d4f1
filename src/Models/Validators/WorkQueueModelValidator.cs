/*
 * Checks that every robot license chosen for a work queue has either no access group or the
 * queue's own access group. The generic parameter lets any view model deriving from
 * WorkQueueViewModel reuse this rule.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Master.Common.Models.Enums;
using System;
using System.Linq;
using EVVIVIO.Master.Common.Extensions;
using System.Threading;
using System.Threading.Tasks;
using Master.Shared;
using User = EVVIVIO.Master.Common.Models.Entities.User;
using Master.ViewModels.WorkQueues;

namespace Master.Models.Validators;

public class WorkQueueModelValidator<T>: AbstractValidator<T> where T: WorkQueueViewModel
{
    private readonly IMasterDatabaseFactory _db;
    public WorkQueueModelValidator(IMasterDatabaseFactory db, IStringLocalizer<SharedResource> localizer)
    {
        _db = db;

        RuleFor(x => x.RobotLicensesIds).MustAsync((x, _, ct) => CheckGroupsAsync(x, ct)).WithMessage(localizer["InvalidWorkQueueGroupsMessage"]);
    }

    private async Task<bool> CheckGroupsAsync(WorkQueueViewModel model, CancellationToken cancellationToken)
    {
        if (model.RobotLicensesIds == null || model.RobotLicensesIds.Count == 0)
            return true;

        var rl = await _db.QueryAsync<RobotLicense>(async q => await q.Where(p => model.RobotLicensesIds.Contains(p.Id)).ToListAsync(cancellationToken));

        // Licenses without a group always pass. For example, with queue group 5, licenses in
        // groups 5 and null pass, but one in group 7 fails. A null queue group fails any license
        // that has a group, and ids with no stored license are not returned, so they are ignored.
        return !rl.Any(x => x.AccessGroupId.HasValue && x.AccessGroupId != model.AccessGroupId);
    }
}
