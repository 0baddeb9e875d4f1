/*
 * Validates again every robot licence whose end date is today or later, all inside one
 * transaction. The ids are read, each licence is loaded and its text is checked by the licence
 * manager. The licence type the manager reads is copied onto the stored row, and licences that are
 * neither valid nor about to expire are logged as warnings. The licence type is the only change
 * written, and it is committed for all licences together at the end.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.QuartzAbstractions;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services.License;
using EVVIVIO.Master.Common.Infrastructure;
using EVVIVIO.Master.Common.Models.Entities;
using EVVIVIO.Utilities.QLicenseCore;
using Master.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Quartz;

namespace EVVIVIO.Master.BusinessLogic.QuartzJobs.BackgroundJobs;

/// <summary>
/// Reads again every robot licence not yet past its end date: the type the licence library reads
/// is stored, and each licence it does not find valid is logged.
/// </summary>
[DisallowConcurrentExecution]
public class CheckRobotLicensesValidityJob : MasterJob<CheckRobotLicensesValidityJob>
{
    public static readonly JobKey Key = new(nameof(CheckRobotLicensesValidityJob), Group);

    private readonly IMasterDatabaseFactory _database;
    private readonly ICompetitiveLicenseManager _licenseManager;

    public CheckRobotLicensesValidityJob(IMasterDatabaseFactory database, ICompetitiveLicenseManager licenseManager,
        ILogger<CheckRobotLicensesValidityJob> logger, IDateTimeProvider dateTimeProvider)
        : base(Key, logger, dateTimeProvider)
    {
        _database = database;
        _licenseManager = licenseManager;
    }

    public override async Task Execute(IJobExecutionContext context)
    {
        await base.Execute(context);
        var token = context.CancellationToken;
        // Only the date part is compared, so a licence ending today is still checked, while one
        // that ended yesterday is not.
        var today = _dateTimeProvider.Now.Date;

        await _database.RunInTransactionAsync(async db =>
        {
            var ids = await _database.QueryAsync<RobotLicense, List<long>>(q => q
                .Where(l => l.ExpirationDateEnd >= today).Select(l => l.Id).ToListAsync(token), cancellationToken: token);
            foreach (var id in ids)
            {
                var license = await db.FindAsync<RobotLicense>(l => l.Id == id, cancellationToken: token);
                if (license == null)
                {
                    continue;
                }

                // A null licence text is passed on as empty rather than skipped, so it is still
                // validated and, if found invalid, logged.
                var info = _licenseManager.ValidateRobotLicense(license.License ?? string.Empty);
                if (info.Entity != null)
                {
                    license.LicenseType = info.Entity.LicenseType;
                }

                if (info.Status is not (LicenseStatus.Valid or LicenseStatus.AboutToExpire))
                {
                    _logger.LogWarning("Robot licence {LicenseName} is {Status}: {Message}", license.DisplayName, info.Status, info.ValidationMsg);
                }
            }

            await db.CommitAsync(token);
        }, token);
    }
}
