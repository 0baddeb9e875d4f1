/*
 * Decides whether a user is locked out and locks users after repeated failed logins. Lock state
 * comes from two user fields: a false LockoutEnabled counts as a block with no end date, and
 * LockoutEnd gives a timed block. HandleFailedLoginAttemptAsync records each failure through the
 * write service and re-reads the count through the read service. Once the count reaches the
 * configured maximum, it sets the lockout end, resets the count, schedules an unblock job for
 * finite lockouts and writes an admin history entry.
 */
using System;
using System.Threading.Tasks;
using Master.QuartzJobs.UserBlockJobs;
using Microsoft.AspNetCore.Identity;
using EVVIVIO.Master.BusinessLogic.Abstractions.Auth;
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.Common.Constants;
using EVVIVIO.Master.Common.Services.Abstractions;
using EVVIVIO.Master.Common.UserAuth;
using EVVIVIO.Master.Infrastructure.UserAuth;
using Quartz;

namespace Master.UserAuthentication
{
    public class LockOutManager : ILockOutManager
    {
        private readonly IUserReadService _userReadService;
        private readonly IUserWriteService _userWriteService;
        private readonly SecurityConfiguration _securityConfiguration;
        private readonly Common.IDateTimeProvider _dateTimeProvider;
        private readonly IQuartzService _quartzService;
        private readonly IAdminHistoryListService _adminHistory;

        public LockOutManager(IUserReadService userReadService, IUserWriteService userWriteService,
            SecurityConfiguration securityConfiguration, Common.IDateTimeProvider dateTimeProvider, IQuartzService quartzService, IAdminHistoryListService adminHistory)
        {
            _userReadService = userReadService;
            _userWriteService = userWriteService;
            _securityConfiguration = securityConfiguration;
            _dateTimeProvider = dateTimeProvider;
            _quartzService = quartzService;
            _adminHistory = adminHistory;
        }

        /// <summary>
        /// A false LockoutEnabled locks the user whatever LockoutEnd holds. Otherwise only an end
        /// later than now locks, and an end equal to now does not.
        /// </summary>
        public bool IsLockedOut(MasterAppUser user)
        {
            if (IsLockoutEnabled(user))
            {
                return true;
            }

            if (user.LockoutEnd.HasValue)
            {
                return user.LockoutEnd.Value > _dateTimeProvider.Now;
            }

            return false;
        }

        /// <summary>
        /// A missing LockoutEnd counts as expired. An end exactly equal to now is neither expired
        /// here nor locked in IsLockedOut.
        /// </summary>
        public bool IsTemporaryLockoutExpired(MasterAppUser user)
        {
            if (user.LockoutEnd.HasValue)
            {
                return user.LockoutEnd < _dateTimeProvider.Now;
            }

            return true;
        }

        /// <summary>
        /// Returns the inverse of the user's flag, so true here means LockoutEnabled is false on
        /// the user.
        /// </summary>
        public bool IsLockoutEnabled(MasterAppUser user)
        {
            return !user.LockoutEnabled;
        }

        public async Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled,
            DateTimeOffset? lockoutEnd)
        {
            // The end date is written only if the flag update succeeded. A failed first step is
            // returned as it is, and LockoutEnd is left unchanged.
            var setLockoutEnabledResult = await SetLockoutEnabledAsync(userId, enabled);
            if (!setLockoutEnabledResult.Succeeded)
            {
                return setLockoutEnabledResult;
            }

            var setLockoutEndResult = await SetLockoutEndAsync(userId, lockoutEnd);

            return setLockoutEndResult;
        }

        public Task<IdentityResult> SetLockoutEnabledAsync(string userId, bool enabled = true)
        {
            return _userWriteService.SetLockoutEnabledAsync(userId, enabled);
        }

        /// <summary>
        /// Set lockout end date.
        /// </summary>
        public Task<IdentityResult> SetLockoutEndAsync(string userId, DateTimeOffset? lockoutEnd)
        {
            return _userWriteService.SetLockoutEndAsync(userId, lockoutEnd);
        }
        
        public async Task<HandleFailedLoginAttemptResult> HandleFailedLoginAttemptAsync(MasterAppUser user,
            SignInResult result, bool isAdAuth, AuthenticationContext context)
        {
            // The failure is recorded before the limit check, so the count grows even while
            // MaxFailedLoginAttempts is 0.
            await _userWriteService.AccessFailedAsync(user.Id);

            var maxAttempts = _securityConfiguration.MaxFailedLoginAttempts;

            if (maxAttempts == 0 /*service is disabled*/)
            {
                return new HandleFailedLoginAttemptResult(false, "");
            }

            // Reads the count after the increment. For example, with a maximum of 3, the third
            // failure gives a count of 3 and locks the user.
            var accessFailedCount = await _userReadService.GetAccessFailedCountAsync(user.Id);
            if (accessFailedCount < maxAttempts)
            {
                return new HandleFailedLoginAttemptResult(false, "");
            }
                
            // A UserLockoutMinutes of zero or less falls back to Int32.MaxValue minutes, about
            // 4,083 years past now.
            var lockoutMinutes = _securityConfiguration.UserLockoutMinutes > 0
                ? _securityConfiguration.UserLockoutMinutes
                : Int32.MaxValue; // lock out forever
            await SetLockoutEndAsync(user.Id, _dateTimeProvider.Now.AddMinutes(lockoutMinutes));
            // Resetting after the lock means failures after an unblock are counted from zero
            // again.
            await _userWriteService.ResetAccessFailedCountAsync(user.Id);
                
            // Schedule unblock job only if not locked forever
            await ScheduleUnblockJobIfNeededAsync(user.Id);

            // The AD form of the message also carries the login from the authentication context.
            // The message is both stored in history and returned to the caller.
            string lockoutComment = isAdAuth ? AuditMessages.UserLockedOutAdTemplate(user.UserName, context.Login, maxAttempts) : AuditMessages.UserLockedOutTemplate(user.UserName, maxAttempts);
            
            await _adminHistory.AddHistory(user, lockoutComment, false);
            
            return new HandleFailedLoginAttemptResult(true, lockoutComment);
        }

        /// <summary>
        /// The job key joins UserUnblockJob.Key with the user id, so it is per user. Now is read
        /// again here, so the start time is computed separately from the LockoutEnd written above.
        /// </summary>
        private Task ScheduleUnblockJobIfNeededAsync(string userId)
        {

            if (_securityConfiguration.UserLockoutMinutes <= 0)
            {
                return Task.CompletedTask;
            }

            var jobKey = new JobKey($"{UserUnblockJob.Key}{userId}");

            var minutesFromNow = _dateTimeProvider.Now.AddMinutes(_securityConfiguration.UserLockoutMinutes);

            return _quartzService.FireAndForgetWithStartTimeAsync<UserUnblockJob>(minutesFromNow, jobKey,
                userId, QuartzJobPriority.Med);
        }
    }
}
