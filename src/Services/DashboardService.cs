/*
 * Builds the chart data for a dashboard and stores each user's dashboard layout. Layouts are
 * serialized to JSON and kept in one DashboardSettings row per user id. When a user has no row
 * yet, loading creates and saves a default four-chart layout. Each chart method queries the shared
 * context and either returns an empty chart for non-admins or keeps only records visible to the
 * current user's groups. It returns ChartData whose dataset arrays line up position by position
 * with Labels. The period-based methods expect PeriodStart and PeriodEnd to be set already, for
 * example by CalculateChartPeriod, and they count PeriodEnd as a whole day by adding one day to
 * it.
 */
using Master.Dashboards;
using Master.Data;
using Master.Models;
using Master.Models.Enums;
using Master.ViewModels;
using Master.ViewModels.ChartViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace Master.Services
{
    public class DashboardService
    {
        /// <summary>
        /// The context is taken from DbContextInstance once, in the constructor, and every query
        /// and save in this instance goes through it.
        /// </summary>
        private RobotizationDbContextBase _db;
        private Microsoft.Extensions.Logging.ILogger<DashboardService> _logger;
        private UsersService _usersService;
        private AgentsService _agentsService;

        public DashboardService(DbContextInstance dbContextInstance, Microsoft.Extensions.Logging.ILogger<DashboardService> logger, UsersService usersService, AgentsService agentsService)
        {
            _db = dbContextInstance.GetRobotizationDbContext();
            _logger = logger;
            _usersService = usersService;
            _agentsService = agentsService;
        }

        /// <summary>
        /// Upserts the caller's layout. The user id is resolved from the name, then the first row
        /// for that id is either updated or a new row is added. A single SaveChangesAsync at the
        /// end commits whichever change was made.
        /// </summary>
        public async Task SaveDashboardSettings(DashboardUserSettings dashboardSettings, string userName)
        {
            // The whole settings object is stored as one JSON string, so any field added to
            // DashboardUserSettings is persisted without a schema change.
            string serializedSettings = JsonConvert.SerializeObject(dashboardSettings);
            var userId = await _usersService.GetUserIdByName(userName);

            var recordToUpdate = await _db.DashboardSettings.FirstOrDefaultAsync(f => f.User == userId);
            if (recordToUpdate != null)
            {
                recordToUpdate.DashboardSettings = serializedSettings;
                _db.Update(recordToUpdate);
            }
            else
            {
                DashboardSetting dashboardSetting = new DashboardSetting
                {
                    DashboardSettings = serializedSettings,
                    User = userId
                };
                _db.Add(dashboardSetting);
            }

            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Has three outcomes. A stored row that deserializes is returned with DashboardData never
        /// null. A row that throws while being read is logged and yields null. A missing row yields
        /// a default layout, which is saved before it is returned.
        /// </summary>
        public async Task<DashboardUserSettings?> LoadDashboardSettings(string userName)
        {
            var userId = await _usersService.GetUserIdByName(userName);

            var dashboardSettings = await _db.DashboardSettings.FirstOrDefaultAsync(f => f.User == userId);

            if (dashboardSettings != null)
            {
                try
                {
                    string jsonSettings = dashboardSettings.DashboardSettings;
                    var settings = JsonConvert.DeserializeObject<DashboardUserSettings>(jsonSettings);
                    // JSON that lacks DashboardData gets an empty list, so callers can enumerate
                    // the charts without a null check. A stored value that deserializes to null
                    // throws on this line and ends up in the catch.
                    if (settings.DashboardData == null) settings.DashboardData = new List<DashboardData>();
                    return settings;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "An exception occured while reading dashboard settings file");
                }
            }
            else
            {
                // The default layout has four charts at positions 1 to 4. The two task-history
                // charts carry only ChartPeriod LastWeek, so their actual dates come from
                // CalculateChartPeriod.
                var settings = new DashboardUserSettings
                {
                    DashboardData = new List<DashboardData>
                    {
                        new DashboardData
                        {
                            Position = 1,
                            ChartMode = ChartMode.Pie,
                            DataSource = DataSource.Agents,
                            Name = "Agents' connection",
                        },
                        new DashboardData
                        {
                            Position = 2,
                            ChartMode = ChartMode.Pie,
                            DataSource = DataSource.Schedulers,
                            Name = "Schedulers activity",
                        },
                        new DashboardData
                        {
                            Position = 3,
                            ChartMode = ChartMode.Pie,
                            DataSource = DataSource.TaskHistories,
                            Name = "Task statuses for last week (pie)",
                            FilterData = new FilterData
                            {
                                ChartPeriod = ChartPeriod.LastWeek,
                            },
                        },
                        new DashboardData
                        {
                            Position = 4,
                            ChartMode = ChartMode.Bar,
                            DataSource = DataSource.TaskHistories,
                            Name = "Task statuses for last week (bar)",
                            FilterData = new FilterData
                            {
                                ChartPeriod = ChartPeriod.LastWeek,
                            },
                        }
                    }
                };
                // Saving the default here means the next load finds a row and skips this branch.
                await SaveDashboardSettings(settings, userName);
                return settings;
            }

            // Reached only after a deserialization failure has been logged.
            return null;
        }

        /// <summary>
        /// Fills PeriodStart and PeriodEnd from the local date for the four preset periods and
        /// returns as soon as one matches. Any other ChartPeriod value leaves both dates as the
        /// caller set them. PeriodEnd is always today itself, and consumers add one day to make it
        /// exclusive. So LastWeek covers today minus seven days through the end of today, which is
        /// eight calendar days.
        /// </summary>
        public void CalculateChartPeriod(FilterData filterData)
        {
            if (filterData.ChartPeriod == ChartPeriod.Today)
            {
                filterData.PeriodStart = DateTime.Today;
                filterData.PeriodEnd = DateTime.Today;
                return;
            }

            if (filterData.ChartPeriod == ChartPeriod.LastWeek)
            {
                filterData.PeriodStart = DateTime.Today.AddDays(-7);
                filterData.PeriodEnd = DateTime.Today;
                return;
            }

            if (filterData.ChartPeriod == ChartPeriod.LastMonth)
            {
                filterData.PeriodStart = DateTime.Today.AddMonths(-1);
                filterData.PeriodEnd = DateTime.Today;
                return;
            }

            if (filterData.ChartPeriod == ChartPeriod.LastYear)
            {
                filterData.PeriodStart = DateTime.Today.AddYears(-1);
                filterData.PeriodEnd = DateTime.Today;
                return;
            }
        }

        /// <summary>
        /// For each license, returns an array of [capacity hours, utilized hours] keyed by its
        /// Name, or by LicenseUID when the name is empty. Capacity is the overlap between the
        /// license validity window and the half-open range from PeriodStart to PeriodEnd plus one
        /// day. Utilization is the sum of each usage interval clipped to that same overlap.
        /// Dictionary.Add throws ArgumentException if two licenses produce the same key.
        /// </summary>
        private async Task<Dictionary<string, double[]>> GetLicensesHourlyUtilization(FilterData filterData)
        {
            var licensesHourlyUtilizations = new Dictionary<string, double[]>();

            IQueryable<RobotLicense> licenses = _db.RobotLicenses.Include(i => i.LicenseUtilizations).AsQueryable();
            if (filterData.LicenseIds != null && filterData.LicenseIds.Length > 0)
            {
                // A null or empty LicenseIds selects every license.
                licenses = licenses.Where(w => filterData.LicenseIds.Contains(w.Id));
            }

            RobotLicense[] license = await licenses.ToArrayAsync();

            // Used only as the end of usage intervals that are still open.
            DateTime now = DateTime.UtcNow;
            // The exclusive upper bound, so that the whole PeriodEnd day is included.
            DateTime periodEnd = filterData.PeriodEnd.AddDays(1);

            foreach (var lic in license)
            {
                double capacityValue = 0;
                double utilizationValue = 0;

                // A license whose validity misses the period entirely still gets an entry with
                // zeros, so it keeps its place in the chart labels.
                if (lic.ExpirationDateEnd < filterData.PeriodStart || lic.ExpirationDateStart > periodEnd)
                {
                    licensesHourlyUtilizations.Add(!string.IsNullOrEmpty(lic.Name) ? lic.Name : lic.LicenseUID, new double[] { capacityValue, utilizationValue });
                    continue;
                }

                // Clips the range to the license validity. Example: an eight-day range is 192 h;
                // if the license expires 48 h after PeriodStart, the end bound becomes the expiry
                // and capacity is 48 h.
                var periodEndBound = periodEnd < lic.ExpirationDateEnd ? periodEnd : lic.ExpirationDateEnd;
                var periodStartBound = filterData.PeriodStart > lic.ExpirationDateStart ? filterData.PeriodStart : lic.ExpirationDateStart;

                capacityValue = (periodEndBound - periodStartBound).TotalHours;
                // Keeps usages that started before the end bound and either ended after the start
                // bound or have no end yet.
                utilizationValue = lic.LicenseUtilizations.Where(w =>
                w.UtilizeStartTime.HasValue
                && w.UtilizeStartTime.Value < periodEndBound
                && (
                (w.UtilizeEndTime.HasValue && w.UtilizeEndTime.Value > periodStartBound)
                || !w.UtilizeEndTime.HasValue))
                .Select(s =>
                {
                    // A closed usage ends at the earlier of its end time and the end bound. An
                    // open usage ends at the end bound if that is already past, otherwise at now.
                    // Example: an open usage that started 10 h ago inside a range that ends in the
                    // future counts as 10 h.
                    var endTime = (s.UtilizeEndTime.HasValue ? s.UtilizeEndTime.Value < periodEndBound ? s.UtilizeEndTime.Value : periodEndBound : periodEndBound < now ? periodEndBound : now);
                    var startTime = s.UtilizeStartTime.Value > periodStartBound ? s.UtilizeStartTime.Value : periodStartBound;
                    return endTime - startTime;
                }).Select(s => s.TotalHours).Sum();

                licensesHourlyUtilizations.Add(!string.IsNullOrEmpty(lic.Name) ? lic.Name : lic.LicenseUID, new double[] { capacityValue, utilizationValue });
            }

            return licensesHourlyUtilizations;
        }

        /// <summary>
        /// Non-admins get an empty chart that keeps the hours axis label. For admins, busy is the
        /// utilized hours and idle is capacity minus busy. Both lists are built in the dictionary's
        /// enumeration order, which is the same order as Keys, so the bars line up with Labels.
        /// </summary>
        public async Task<ChartData> GetLicensesHourlyUtilizationChartData(FilterData filterData)
        {
            bool isAdmin = _usersService.IsCurrentUserAdmin();

            if (!isAdmin)
            {
                return new ChartData
                {
                    Labels = new string[] { },
                    Datasets = new Dictionary<string, double[]>(),
                    YAxisLabel = "hours",
                };
            }

            var licensesHourlyUtilizations = await GetLicensesHourlyUtilization(filterData);

            var busy = new List<double>();
            var idle = new List<double>();

            foreach (var kvp in licensesHourlyUtilizations)
            {
                busy.Add(kvp.Value[1]);
                idle.Add(kvp.Value[0] - kvp.Value[1]);
            }

            ChartData chartData = new ChartData
            {
                Labels = licensesHourlyUtilizations.Keys.ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    { "busy", busy.ToArray() },
                    { "idle", idle.ToArray() }
                },
                Colors = new string[] { "#9052CD", "#F95936" },
                YAxisLabel = "hours",
            };

            return chartData;
        }

        /// <summary>
        /// Works like the hourly chart, but both values are divided by the hours of the whole
        /// requested range rather than by each license's capacity. Example: over 192 h, 48 h busy
        /// shows as 25%. A license that is valid for only half the range therefore sums to at most
        /// 50% across busy and idle.
        /// </summary>
        public async Task<ChartData> GetLicensesPercentageUtilizationChartData(FilterData filterData)
        {
            bool isAdmin = _usersService.IsCurrentUserAdmin();

            if (!isAdmin)
            {
                return new ChartData
                {
                    Labels = new string[] { },
                    Datasets = new Dictionary<string, double[]>(),
                    YAxisLabel = "%",
                };
            }

            // PeriodEnd plus one day matches the exclusive bound used inside
            // GetLicensesHourlyUtilization.
            double totalHoursInPeriod = (filterData.PeriodEnd.AddDays(1) - filterData.PeriodStart).TotalHours;

            var licensesHourlyUtilizations = await GetLicensesHourlyUtilization(filterData);

            var busy = new List<double>();
            var idle = new List<double>();

            foreach (var kvp in licensesHourlyUtilizations)
            {
                busy.Add(kvp.Value[1] / totalHoursInPeriod * 100);
                idle.Add((kvp.Value[0] - kvp.Value[1]) / totalHoursInPeriod * 100);
            }

            ChartData chartData = new ChartData
            {
                Labels = licensesHourlyUtilizations.Keys.ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    { "busy", busy.ToArray() },
                    { "idle", idle.ToArray() }
                },
                Colors = new string[] { "#9052CD", "#F95936" },
                YAxisLabel = "%",
            };

            return chartData;
        }

        /// <summary>
        /// Produces one dataset per license, keyed by LicenseUID. Each dataset's array holds one
        /// hours value per task, aligned with Labels. Only licenses that have at least one matching
        /// usage get a dataset, while every selected task gets a column, with zero where there is
        /// no usage. Usages are clipped to the requested range, not to the license validity window.
        /// </summary>
        public async Task<ChartData> GetLicensesHourlyUtilizationByTasks(FilterData filterData)
        {
            bool isAdmin = _usersService.IsCurrentUserAdmin();

            if (!isAdmin)
            {
                return new ChartData
                {
                    Labels = new string[] { },
                    Datasets = new Dictionary<string, double[]>(),
                    YAxisLabel = "hours",
                };
            }

            DateTime periodEnd = filterData.PeriodEnd.AddDays(1);
            var taskIds = filterData.TaskIds;

            // Keeps usages tied to a task that started before the exclusive end and either ended
            // after PeriodStart or are still open.
            IQueryable<LicenseUtilization> utilizationsByTasksQuery = _db.LicenseUtilizations.Include(i => i.Task).Include(i => i.RobotLicense).Where(w =>
            w.TaskID != null
            && w.UtilizeStartTime != null
            && w.UtilizeStartTime.Value < periodEnd
            && ((w.UtilizeEndTime != null && w.UtilizeEndTime.Value > filterData.PeriodStart) || w.UtilizeEndTime == null));
            // The same task filter is applied here and to the task list below, so the columns and
            // the values computed for them refer to the same tasks.
            if (taskIds != null && taskIds.Length != 0) { utilizationsByTasksQuery = utilizationsByTasksQuery.Where(w => taskIds.Contains(w.TaskID.Value)); }

            var utilizationsByTasks = await utilizationsByTasksQuery.ToArrayAsync();

            // Reduces the usages to the distinct licenses they touch, mapping each license id to
            // its UID. The UID becomes the dataset key further down, and two licenses sharing a
            // UID would make that Add throw.
            var usedLicenses = utilizationsByTasks.GroupBy(g => new { id = g.RobotLicenseID, licenseUid = g.RobotLicense.LicenseUID })
                .ToDictionary(k => k.Key.id, v => v.Key.licenseUid);

            var availableTasksQuery = _db.Tasks.AsQueryable();
            if (taskIds != null && taskIds.Length != 0) { availableTasksQuery = availableTasksQuery.Where(w => taskIds.Contains(w.Id)); }
            var availableTasks = await availableTasksQuery.ToDictionaryAsync(k => k.Id, v => v.Name);

            // Holds the number of tasks, which is used as the length of each license's array.
            var utilizationByLicenseAndTasks = availableTasks.Count;
            DateTime now = DateTime.UtcNow;

            var hourlyUtilizationsByTasks = new Dictionary<string, double[]>();
            foreach (var lic in usedLicenses)
            {
                var utilization = new double[utilizationByLicenseAndTasks];
                var index = 0;
                // Walks the same dictionary that later supplies Labels, so index i here
                // corresponds to label i.
                foreach (var task in availableTasks)
                {
                    // Filters the in-memory usages again for every license and task pair, then
                    // sums the clipped hours.
                    double value = utilizationsByTasks.Where(w => w.RobotLicenseID == lic.Key && w.TaskID == task.Key).Select(s =>
                    {
                        // Uses the same clipping rule as GetLicensesHourlyUtilization, but against
                        // the request bounds: a closed usage is capped at periodEnd, and an open
                        // one ends at periodEnd or now, whichever is earlier.
                        var endTime = (s.UtilizeEndTime.HasValue ?s.UtilizeEndTime.Value < periodEnd ? s.UtilizeEndTime.Value : periodEnd : periodEnd < now ? periodEnd : now);
                        var startTime = s.UtilizeStartTime.Value > filterData.PeriodStart ? s.UtilizeStartTime.Value : filterData.PeriodStart;
                        return endTime - startTime;
                    }).Select(s => s.TotalHours).Sum();

                    utilization[index++] = value;
                }

                hourlyUtilizationsByTasks.Add(lic.Value, utilization);
            }

            ChartData chartData = new ChartData
            {
                Labels = availableTasks.Select(s => s.Value).ToArray(),
                Datasets = hourlyUtilizationsByTasks,
                YAxisLabel = "hours",
            };

            return chartData;
        }

        /// <summary>
        /// Gives one label per agent and two complementary datasets of 1 and 0, so each agent
        /// contributes exactly one unit to either Connected or Disconnected. For non-admins, the
        /// full list is loaded first and then narrowed to agents that IsRecordAvailable allows for
        /// the user's groups.
        /// </summary>
        public async Task<ChartData> GetAgentConnectionChartData()
        {
            var agentList = (await _agentsService.GetActualAgentList()).ToList();

            if (!_usersService.IsCurrentUserAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                agentList = agentList.Where(w => w.Agent.IsRecordAvailable(userGroups)).ToList();
            }

            ChartData chartData = new ChartData
            {
                Labels = agentList.Select(s => s.Agent.Name).ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    {  "Connected", agentList.Select(s => Convert.ToDouble(s.IsConnect)).ToArray() },
                    {  "Disconnected", agentList.Select(s => Convert.ToDouble(!s.IsConnect)).ToArray() }
                },
                Colors = new string[] { "#9052CD", "#F95936" },
            };

            return chartData;
        }

        /// <summary>
        /// Loads every scheduler together with its task, process and schedule type, then narrows
        /// the list for non-admins. Active and Disabled are complementary 1 and 0 values for each
        /// scheduler.
        /// </summary>
        public async Task<ChartData> GetSchedulerChartData()
        {
            var schedulers = await _db.Schedulers
                            .Include(i => i.Task)
                            .Include(i => i.Process)
                            .Include(i => i.ScheduleType)
                            .ToListAsync();

            if (!_usersService.IsCurrentUserAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                schedulers = schedulers.Where(w => w.IsRecordAvailable(userGroups)).ToList();
            }

            ChartData chartData = new ChartData
            {
                Labels = schedulers.Select(s => $"{(s.Task != null ? s.Task.Name : s.Process?.Name)} | {s.ScheduleType.Name}").ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    {  "Active", schedulers.Select(s => Convert.ToDouble(s.IsActive)).ToArray() },
                    {  "Disabled", schedulers.Select(s => Convert.ToDouble(!s.IsActive)).ToArray() }
                },
                Colors = new string[] { "#9052CD", "#F95936" },
            };

            return chartData;
        }

        /// <summary>
        /// Counts task-history records per task and per Status value. Each Status becomes a dataset
        /// whose array is aligned with the task labels.
        /// </summary>
        public async Task<ChartData> GetTaskHistoryChartData(FilterData filterData)
        {
            // SpecifyKind marks the bounds as UTC without shifting the clock value, so the
            // comparison uses the same wall-clock dates the filter holds.
            var periodStart = DateTime.SpecifyKind(filterData.PeriodStart, DateTimeKind.Utc);
            DateTime periodEnd = filterData.PeriodEnd.AddDays(1);
            var periodEndUtc = DateTime.SpecifyKind(periodEnd, DateTimeKind.Utc);

            // Keeps any run that overlaps the range, meaning it started before the exclusive end
            // and ended after the start.
            var tasksQuery = _db.TasksHistory.Include(i => i.Task).Where(w =>
            w.StartTime < periodEndUtc
            && w.EndTime > periodStart);

            if (!_usersService.IsCurrentUserAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();
                // IsRecordAvailable runs in memory, so all tasks are loaded here. Only the
                // resulting id array is then passed into the database query.
                var availableTaskIds = _db.Tasks.AsEnumerable().Where(w => w.IsRecordAvailable(userGroups)).Select(s => s.Id).ToArray();
                tasksQuery = tasksQuery.Where(w => availableTaskIds.Contains(w.TaskID));
            }

            if (filterData.TaskIds != null && filterData.TaskIds.Length != 0)
            {
                tasksQuery = tasksQuery.Where(w => filterData.TaskIds.Contains(w.TaskID));
            }

            var tasks = await tasksQuery.ToArrayAsync();

            // Groups by id and name together. Labels and every dataset enumerate this same
            // grouping, so their orders agree.
            var record = tasks.GroupBy(g => new { g.TaskID, g.Task.Name });

            // Builds one dataset per Status member, in the order Enum.GetValues returns them.
            // Colors are paired with datasets by position, so that order decides each status's
            // color.
            var dict = Enum.GetValues(typeof(Status)).Cast<Status>().ToDictionary(t => t, t => t.ToString());
            var data = new Dictionary<string, double[]>();
            foreach (var kvp in dict)
            {
                // For each task group, counts the runs with this status. Groups with no such run
                // get 0, which keeps every array the same length as Labels.
                var result = record.Select(s => (double)s.Count(c => c.Status == kvp.Key)).ToArray();
                data.Add(kvp.Value, result);
            }

            ChartData chartData = new ChartData
            {
                Labels = record.Select(s => s.Key.Name).ToArray(),
                Datasets = data,
                Colors = new string[] { "#c9cbcf", "#ffee56", "#ff5656", "#52d988", "#5697ff", "#9a56ff", "#ff56c1" },
            };

            return chartData;
        }

        /// <summary>
        /// Reports items Added, Processed and a running Remaining for one queue, either hourly or
        /// daily. A non-admin who cannot see the queue gets an empty chart.
        /// </summary>
        public async Task<ChartData> GetQueueChartData(FilterData filterData)
        {
            if (!_usersService.IsCurrentUserAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();

                var queue = await _db.Queues.FindAsync(filterData.QueueId);
                if (!queue.IsRecordAvailable(userGroups))
                {
                    return new ChartData
                    {
                        Labels = new string[] { },
                        Datasets = new Dictionary<string, double[]>(),
                    };
                }
            }

            DateTime periodEnd = filterData.PeriodEnd.AddDays(1);

            // Selects items that were created or finished processing within the range, so each
            // item can feed either count.
            QueueItem[] queueItems = await _db.QueueItems.Where(w =>
            w.QueueId == filterData.QueueId
            && ((w.CreationTime >= filterData.PeriodStart
            && w.CreationTime < periodEnd)
            || (w.ProcessEndTime != null
            && w.ProcessEndTime.Value >= filterData.PeriodStart
            && w.ProcessEndTime.Value < periodEnd)))
                .ToArrayAsync();

            var added = new List<double>();
            var processed = new List<double>();
            var remaining = new List<double>();

            var addedCount = 0L;
            var processedCount = 0L;

            // Produces one entry per calendar day from PeriodStart through PeriodEnd. Example:
            // when PeriodStart equals PeriodEnd, the span is one day, giving a single entry;
            // LastWeek gives eight entries.
            DateTime[] dateRange = Enumerable.Range(0, periodEnd.Subtract(filterData.PeriodStart).Days)
                                             .Select(offset => filterData.PeriodStart.AddDays(offset))
                                             .ToArray();
            // A single-day range switches to 24 hourly buckets, labelled 0 to 23.
            if (dateRange.Length == 1)
            {
                DateTime targetDate = dateRange[0].Date;
                for (int i = 0; i < 24; i++)
                {
                    var addedData = queueItems.Count(c => c.CreationTime.Date == targetDate && c.CreationTime.Hour == i);
                    var processedData = queueItems.Count(c => c.ProcessEndTime.HasValue && c.ProcessEndTime.Value.Date == targetDate && c.ProcessEndTime.Value.Hour == i);

                    addedCount += addedData;
                    processedCount += processedData;

                    added.Add(addedData);
                    processed.Add(processedData);
                    // Remaining is the cumulative added count minus the cumulative processed
                    // count. It starts from zero at the first bucket and counts only items fetched
                    // by the query above.
                    remaining.Add(addedCount - processedCount);
                }

                return new ChartData
                {
                    Labels = Enumerable.Range(0, 24).Select(s => $"{ s }").ToArray(),
                    Datasets = new Dictionary<string, double[]>
                    {
                        { "Added", added.ToArray() },
                        { "Processed", processed.ToArray() },
                        { "Remaining", remaining.ToArray() }
                    }
                };
            }

            foreach (DateTime date in dateRange)
            {
                // In the daily mode, items are bucketed by calendar date, with creation and
                // processing end counted independently.
                var addedData = queueItems.Count(c => c.CreationTime.Date == date.Date);
                var processedData = queueItems.Count(c => c.ProcessEndTime.HasValue && c.ProcessEndTime.Value.Date == date.Date);

                addedCount += addedData;
                processedCount += processedData;

                added.Add(addedData);
                processed.Add(processedData);
                remaining.Add(addedCount - processedCount);
            }

            ChartData chartData = new ChartData
            {
                Labels = dateRange.Select(s => s.ToShortDateString()).ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    { "Added", added.ToArray() },
                    { "Processed", processed.ToArray() },
                    { "Remaining", remaining.ToArray() }
                }
            };

            return chartData;
        }

        /// <summary>
        /// Mirrors GetQueueChartData for a task queue, with EntryTime in place of CreationTime.
        /// That includes the same access check, the exclusive end, the switch to hourly buckets for
        /// a single day and the running Remaining.
        /// </summary>
        public async Task<ChartData> GetTaskQueueChartData(FilterData filterData)
        {
            if (!_usersService.IsCurrentUserAdmin())
            {
                var userGroups = await _usersService.GetCurrentUserGroupsAsync();

                var taskQueue = await _db.TaskQueues.FindAsync(filterData.TaskQueueId);
                if (!taskQueue.IsRecordAvailable(userGroups))
                {
                    return new ChartData
                    {
                        Labels = new string[] { },
                        Datasets = new Dictionary<string, double[]>(),
                    };
                }
            }

            DateTime periodEnd = filterData.PeriodEnd.AddDays(1);
            // Keeps items that entered or finished processing within the range, for the requested
            // task queue only.
            TaskQueueItem[] queueItems = await _db.TaskQueueItems.Where(w =>
            w.TaskQueueId == filterData.TaskQueueId
            && ((w.EntryTime >= filterData.PeriodStart
            && w.EntryTime < periodEnd)
            || (w.ProcessEndTime != null
            && w.ProcessEndTime.Value >= filterData.PeriodStart
            && w.ProcessEndTime.Value < periodEnd)))
                .ToArrayAsync();

            var added = new List<double>();
            var processed = new List<double>();
            var remaining = new List<double>();

            var addedCount = 0L;
            var processedCount = 0L;

            // Builds one entry per day, as in the queue chart. A range of exactly one day produces
            // the hourly breakdown below.
            DateTime[] dateRange = Enumerable.Range(0, periodEnd.Subtract(filterData.PeriodStart).Days)
                                             .Select(offset => filterData.PeriodStart.AddDays(offset))
                                             .ToArray();
            if (dateRange.Length == 1)
            {
                DateTime targetDate = dateRange[0].Date;
                for (int i = 0; i < 24; i++)
                {
                    var addedData = queueItems.Count(c => c.EntryTime.Date == targetDate && c.EntryTime.Hour == i);
                    var processedData = queueItems.Count(c => c.ProcessEndTime.HasValue && c.ProcessEndTime.Value.Date == targetDate && c.ProcessEndTime.Value.Hour == i);

                    addedCount += addedData;
                    processedCount += processedData;

                    added.Add(addedData);
                    processed.Add(processedData);
                    remaining.Add(addedCount - processedCount);
                }

                return new ChartData
                {
                    Labels = Enumerable.Range(0, 24).Select(s => $"{ s }").ToArray(),
                    Datasets = new Dictionary<string, double[]>
                    {
                        { "Added", added.ToArray() },
                        { "Processed", processed.ToArray() },
                        { "Remaining", remaining.ToArray() }
                    }
                };
            }

            foreach (DateTime date in dateRange)
            {
                // Counts by calendar date. An item that entered and finished on the same day adds
                // to both Added and Processed, leaving Remaining unchanged for that day.
                var addedData = queueItems.Count(c => c.EntryTime.Date == date.Date);
                var processedData = queueItems.Count(c => c.ProcessEndTime.HasValue && c.ProcessEndTime.Value.Date == date.Date);

                addedCount += addedData;
                processedCount += processedData;

                added.Add(addedData);
                processed.Add(processedData);
                remaining.Add(addedCount - processedCount);
            }

            ChartData chartData = new ChartData
            {
                Labels = dateRange.Select(s => s.ToShortDateString()).ToArray(),
                Datasets = new Dictionary<string, double[]>
                {
                    { "Added", added.ToArray() },
                    { "Processed", processed.ToArray() },
                    { "Remaining", remaining.ToArray() }
                }
            };

            return chartData;
        }
    }
}
