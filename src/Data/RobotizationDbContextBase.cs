/*
 * Declares every table the application maps, as DbSet properties on a plain DbContext.
 * RobotizationDBContext builds on this class, adding the timeout and model configuration. The
 * marked properties are virtual so a test double can override them. The unmarked ones can only be
 * replaced by EF itself at runtime.
 */
using Master.Models;
using Microsoft.EntityFrameworkCore;

namespace Master.Data
{
    public class RobotizationDbContextBase:DbContext
    {
        public virtual DbSet<Agent> Agents { get; set; }
        public virtual DbSet<Project> Projects { get; set; }
        public virtual DbSet<Models.Task> Tasks { get; set; }
        public virtual DbSet<TaskHistory> TasksHistory { get; set; }
        public virtual DbSet<Logs> Logs { get; set; }
        public virtual DbSet<Scheduler> Schedulers { get; set; }
        public virtual DbSet<ScheduleType> ScheduleTypes { get; set; }
        /// <summary>
        /// Data, TaskParams and the sets after MasterLicenseConfig, apart from MasterLicenseConfig
        /// itself, are not virtual, so a subclass or mock cannot override them.
        /// </summary>
        public DbSet<Models.Data> Data { get; set; }
        public DbSet<TaskParam> TaskParams { get; set; }
        public virtual DbSet<Process> Processes { get; set; }
        public virtual DbSet<ProcessHistory> ProcessesHistorie { get; set; }
        public virtual DbSet<ProcessLog> ProcessesLog { get; set; }
        public virtual DbSet<Audit> Audits { get; set; }
        public virtual DbSet<Group> Groups { get; set; }
        public DbSet<CredentialInfo> CredentialInfos { get; set; }
        public virtual DbSet<MasterLicense> MasterLicenses { get; set; }
        public virtual DbSet<RobotLicense> RobotLicenses { get; set; }
        public virtual DbSet<LicenseUtilization> LicenseUtilizations { get; set; }
        public virtual DbSet<MasterLicenseConfig> MasterLicenseConfig { get; set; }
        public DbSet<Queue> Queues { get; set; }
        public DbSet<QueueItem> QueueItems { get; set; }
        public DbSet<ProjectVersion> ProjectVersions { get; set; }
        public DbSet<DashboardSetting> DashboardSettings { get; set; }
        public DbSet<TaskAgent> TaskAgents { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<ProcessData> ProcessData { get; set; }
        public DbSet<ProcessTasks> ProcessTasks { get; set; }
        public DbSet<TaskQueue> TaskQueues { get; set; }
        public DbSet<Host> Hosts { get; set; }
        public DbSet<TaskQueueItem> TaskQueueItems { get; set; }
        public DbSet<TaskQueueRobotLicense> TaskQueueRobotLicenses { get; set; }
        public DbSet<ConnectedAgent> ConnectedAgents { get; set; }
        public DbSet<FilterSet> FilterSets { get; set; }
        public DbSet<FilterSetItem> FilterSetItems { get; set; }
        public DbSet<FilterSetFastItem> FilterSetFastItems { get; set; }
        /// <summary>
        /// This constructor takes options built for this exact type, for when the base context is
        /// used on its own.
        /// </summary>
        public RobotizationDbContextBase(DbContextOptions<RobotizationDbContextBase> options) : base(options) { }

        /// <summary>
        /// A derived context cannot pass its own DbContextOptions&lt;T&gt; to the public
        /// constructor, so this protected one accepts the non-generic form instead.
        /// </summary>
        protected RobotizationDbContextBase(DbContextOptions options) : base(options)
        {
        }
    }


}
