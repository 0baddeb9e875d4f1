/*
 * Serves the dashboard page, its chart data and the saving of per-user dashboard settings, all to
 * signed-in users with the matching dashboard permission. Index builds select lists of tasks,
 * queues and task queues, and of licenses for admins only, narrowing each list to the current
 * user's groups when the user is not an admin. It hands these lists to the view along with the
 * user's saved settings and the fixed list of data source settings. FormChartData picks from that
 * same list the entry whose DataSource matches the request and lets it build the chart through the
 * dashboard service. SaveDashboardSettings stores settings under the user's name, which is the key
 * Index loads them by.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Master.Models;
using Master.Dashboards;
using Master.Dashboards.Implementation;
using Master.Models.Enums;
using Master.Services;
using Master.UserAuth;
using Microsoft.EntityFrameworkCore;
using Master.UserAuth.Permissions;
using Master.ViewModels.ChartViewModels;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Controllers
{
    [Authorize]
    public class DashboardController : Controller
    {
        private readonly Data.RobotizationDbContextBase _db;
        private readonly AuditService _auditService;
        private readonly DashboardService _dashboardService;
        private readonly UsersService _usersService;
        private readonly List<AbstractDashboardDataSourceSettings> _dashboardDataSourceSettings;
        public DashboardController(Data.DbContextInstance dbContextInstance, AuditService auditService,
            DashboardService dashboardService, UsersService usersService)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _auditService = auditService;
            _dashboardService = dashboardService;
            _usersService = usersService;
            // The list order decides which entry FormChartData uses when two entries share a
            // DataSource, because First returns the earliest match.
            _dashboardDataSourceSettings = new List<AbstractDashboardDataSourceSettings>()
            {
                new LicensesUtilizationDashboardDataSourceSettings(),
                new LicensesUtilizationPercentageDashboardDataSourceSettings(),
                new LicenseUtilizationByTasksDashboardDataSourceSettings(),
                new AgentsDashboardDataSourceSettings(),
                new SchedulersDashboardDataSourceSettings(),
                new TaskHistoriesDashboardDataSourceSettings(),
                new QueuesDashboardDataSourceSettings(),
                new TaskQueuesDashboardDataSourceSettings(),
            };
        }

        [PermissionAuthorize(PermissionEnum.DashBoardRead)]
        public async Task<IActionResult> Index()
        {
            var schedulers = await _db.Schedulers.ToArrayAsync();

            // All four dictionaries start empty, so a non-admin gets an empty license list, since
            // only the admin branch fills licensesData.
            var licensesData = new Dictionary<int, string>();
            var tasksData = new Dictionary<int, string>();
            var queuesData = new Dictionary<int, string>();
            var taskQueuesData = new Dictionary<int, string>();
            if (User.IsAdmin())
            {
                 // Each label is the license Name, or the first eight characters of LicenseUID
                 // when Name is null or empty, followed by " until " and the short date of
                 // ExpirationDateEnd.
                 licensesData = await _db.RobotLicenses.ToDictionaryAsync(k => k.Id, v =>
                     (!string.IsNullOrEmpty(v.Name) ? v.Name : v.LicenseUID.Substring(0, 8)) + " until " +
                     v.ExpirationDateEnd.ToShortDateString());

                // Deleted tasks are left out in both branches, so a deleted task never appears in
                // the task list.
                tasksData = await _db.Tasks.Where(w => !w.IsDeleted).ToDictionaryAsync(k => k.Id, v => v.Name);

                queuesData = await _db.Queues.ToDictionaryAsync(k => k.Id, v => v.Name);

                taskQueuesData = await _db.TaskQueues.ToDictionaryAsync(k => k.Id, v => v.Name);
            }
            else
            {
                // For non-admins, whole tables are loaded and then filtered in memory with
                // IsRecordAvailable against the user's groups, so only records available to those
                // groups reach the lists.
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                schedulers = schedulers.Where(w => w.IsRecordAvailable(userGroups)).ToArray();

                var tasks = await _db.Tasks.Where(w => !w.IsDeleted).ToArrayAsync();
                tasksData = tasks.Where(w => w.IsRecordAvailable(userGroups))
                    .ToDictionary(k => k.Id, v => v.Name);

                var queues = await _db.Queues.ToArrayAsync();
                queuesData = queues.Where(w => w.IsRecordAvailable(userGroups))
                    .ToDictionary(k => k.Id, v => v.Name);

                var taskQueues = await _db.TaskQueues.ToArrayAsync();
                taskQueuesData = taskQueues.Where(w => w.IsRecordAvailable(userGroups))
                    .ToDictionary(k => k.Id, v => v.Name);
            }

            // Each SelectList takes the dictionary Key as the option value and the Value as its
            // display text.
            var chartViewModel = new ChartViewModel
            {
                DashboardSettings = await _dashboardService.LoadDashboardSettings(User.Identity.Name),
                DashboardDataSourceSettings = _dashboardDataSourceSettings,
                LicensesDataSelectList = new SelectList(licensesData, "Key", "Value"),
                TasksDataSelectList = new SelectList(tasksData, "Key", "Value"),
                QueuesDataSelectList = new SelectList(queuesData, "Key", "Value"),
                TaskQueuesDataSelectList = new SelectList(taskQueuesData, "Key", "Value"),
            };
            await _auditService.AddAuditRecord(User.Identity.Name, LoggableAction.Read, "Dashboard");

            // IsDisabled is true when the user lacks DashBoardUpdate, letting the view lock
            // editing. The save action is also guarded separately by its own attribute.
            ViewBag.IsDisabled = !User.HasPermission(PermissionEnum.DashBoardUpdate.ToString());

            return View(chartViewModel);
        }

        [PermissionAuthorize(PermissionEnum.DashBoardRead)]
        [HttpPost]
        public async Task<ChartData> FormChartData(DashboardData dashboardData)
        {
            // First throws when no entry matches the requested DataSource, so an unknown source
            // fails the request instead of returning empty data.
            var dashboardDataSourceSettings =
                _dashboardDataSourceSettings.First(f => f.DataSource == dashboardData.DataSource);
            var chartData = await dashboardDataSourceSettings.GetChartData(_dashboardService, dashboardData.FilterData);
            return chartData;
        }

        [PermissionAuthorize(PermissionEnum.DashBoardUpdate)]
        [HttpPost]
        public async Task SaveDashboardSettings(DashboardUserSettings dashboardSettings)
        {
            // Settings are keyed by User.Identity.Name, the same value Index passes to
            // LoadDashboardSettings.
            await _dashboardService.SaveDashboardSettings(dashboardSettings, User.Identity.Name);
        }
    }
}
