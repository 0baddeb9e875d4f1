/*
 * Tracks which robot licenses are in use. Each use is a LicenseUtilization row with a start time
 * and a null end time while it is open. The row is tied either to a task (with its project and
 * agent) or to a user. Task and user methods open and close these rows. Separately, the
 * RobotLicense.IsFree flag is set by LockRobotLicenseConcurrency and reset by
 * UnlockLicenseByTaskAsync. The user methods never touch IsFree. All methods share one database
 * context, so a SaveChanges call writes every change tracked so far.
 */
using Master.Data;
using Master.License;
using Master.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using QLicenseCore;
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Threading.Tasks;

namespace Master.Services
{
    public partial class RobotLicenseUtilizationService
    {
        private readonly RobotizationDbContextBase _db;
        private readonly CompetitiveLicenseManager _competitiveLicenseManager;
        private readonly UsersService _usersService;
        private readonly ILogger<RobotLicenseUtilizationService> _logger;

        public RobotLicenseUtilizationService(DbContextInstance dbInstance, CompetitiveLicenseManager competitiveLicenseManager, UsersService usersService, ILogger<RobotLicenseUtilizationService> logger)
        {
            // The context is fetched once per service instance and reused by every method.
            this._db = dbInstance.GetRobotizationDbContext();
            _competitiveLicenseManager = competitiveLicenseManager;
            _usersService = usersService;
            _logger = logger;
        }

        /// <summary>
        /// Inserts an open utilization row only; the license's IsFree flag is left unchanged.
        /// </summary>
        public async Task LockLicenseByTaskAsync(int licenseID, int taskID, string agentName)
        {
            var utilizer = new LicenseUtilization();
            var task = await this._db.Tasks.FindAsync(taskID);
            var agent = await this._db.Agents.FirstOrDefaultAsync(f => f.Name == agentName);

            utilizer.RobotLicenseID = licenseID;
            utilizer.UtilizeStartTime = DateTime.UtcNow;
            utilizer.UtilizeEndTime = null;
            utilizer.TaskID = taskID;
            // FindAsync gives null for an unknown task id, so this line throws; an unknown agent
            // name only leaves AgentID null.
            utilizer.ProjectID = task.ProjectID;
            utilizer.AgentID = agent?.Id;
            await _db.AddAsync(utilizer);
            await _db.SaveChangesAsync();
        }

        public async Task UnlockLicenseByTaskAsync(int taskID)
        {
            // Only the first open row for the task is closed; any further open rows for it stay
            // open.
            var utilizationRecord = await _db.LicenseUtilizations.Where(x => x.TaskID == taskID && x.UtilizeEndTime == null).FirstOrDefaultAsync();
            if (utilizationRecord != null)
            {
                utilizationRecord.UtilizeEndTime = DateTime.UtcNow;
                RobotLicense robotLic = await _db.RobotLicenses.FirstOrDefaultAsync(lic => lic.Id == utilizationRecord.RobotLicenseID);
                // The end time is saved before the flag loop, so the closed row is stored even if
                // setting IsFree keeps failing.
                await _db.SaveChangesAsync();

                bool failed = false;
                do
                {
                    failed = false;
                    // Each pass reloads current database values before setting IsFree, so a save
                    // that threw is retried against fresh data; the loop has no retry limit.
                    await _db.Entry(robotLic).ReloadAsync();
                    robotLic.IsFree = true;
                    try
                    {
                        await _db.SaveChangesAsync();
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                } while (failed);
            }
        }

        public async Task<List<RobotLicense>> GetVacantLicensesAsync(IEnumerable<int> taskGroups)
        {
            int[] notLockedLicensesIds = await GetFreeLicenseIdsAsync(taskGroups);

            // AsNoTracking means later edits to these objects are not saved through this context.
            var result = await _db.RobotLicenses.AsNoTracking().Where(w => notLockedLicensesIds.Contains(w.Id)).ToListAsync();
            return result;
        }

        /// <summary>
        /// Returns the updated license, or null when it is already in the requested state or any
        /// step throws. Example: toLock=true with IsFree=false matches the check below and returns
        /// null without saving.
        /// </summary>
        public RobotLicense LockRobotLicenseConcurrency(int license, bool toLock)
        {
            string action = toLock ? "Lock" : "Unlock";
            try
            {
                // First throws when no license has this id; the general catch turns that into
                // null.
                RobotLicense robotLic = _db.RobotLicenses.First(lic => lic.Id == license);

                _db.Entry(robotLic).Reload(); // info about robot lic may have been updated already

                // if license was already locked, then we cannot lock it again
                // the same in unlock situation - we are not allowed to unlock it twice
                if (robotLic.IsFree == !toLock)
                {
                    return null;
                }

                robotLic.IsFree = !toLock;
                _db.SaveChanges();
                return robotLic;
            }
            catch (DbUpdateConcurrencyException)
            {
                // A concurrent change to the license makes SaveChanges throw here, so two callers
                // cannot both switch the same flag.
                Console.WriteLine("Concurrency exeption LockRobotLic on " + action);
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine($"Common exeption LockRobotLic on {action}. Message = {e}");
                return null;
            }
        }

        public async Task<bool> IsLicenseLockedByUser(string userName)
        {
            // The argument is compared with UserID as given, without the name lookup used by the
            // other user methods.
            var query = _db.LicenseUtilizations.Where(x => x.UserID == userName && x.UtilizeEndTime == null);
            int count = await query.CountAsync();
            return count > 0;
        }

        public async Task LockLicenseByUser(string licenseUID, string userName)
        {
            var utilizer = new LicenseUtilization();
            // FirstAsync throws when no license has this UID; only the id is read, so tracking is
            // skipped.
            int licenseId = (await _db.RobotLicenses.AsNoTracking().FirstAsync(f => f.LicenseUID == licenseUID)).Id;
            utilizer.RobotLicenseID = licenseId;

            utilizer.UserID = await _usersService.GetUserIdByName(userName);
            utilizer.UtilizeStartTime = DateTime.UtcNow;
            utilizer.UtilizeEndTime = null;

            await _db.AddAsync(utilizer);
            await _db.SaveChangesAsync();
        }

        public async Task UnlockAllLicensesByUser(string userName)
        {
            var userId = await _usersService.GetUserIdByName(userName);

            // Rows are saved one at a time, so earlier rows stay closed even if a later save
            // throws.
            var utilizationRecord = _db.LicenseUtilizations.Where(x => x.UserID == userId && x.UtilizeEndTime == null).ToArray();
            foreach (var license in utilizationRecord)
            {
                license.UtilizeEndTime = DateTime.UtcNow;
                await _db.SaveChangesAsync();
            }
        }

        public async Task UnlockLicenseByUserAsync(string licenseUID, string userName)
        {
            var userId = await _usersService.GetUserIdByName(userName);

            // The Where clause reads the RobotLicense navigation to match by UID; only the first
            // open match is closed.
            var utilizationRecord = _db.LicenseUtilizations.Include(i => i.RobotLicense).Where(x => x.UserID == userId && x.RobotLicense.LicenseUID == licenseUID && x.UtilizeEndTime == null).FirstOrDefault();
            if (utilizationRecord != null)
            {
                utilizationRecord.UtilizeEndTime = DateTime.UtcNow;
                await _db.SaveChangesAsync();
            }
        }
    }
}
