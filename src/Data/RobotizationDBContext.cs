/*
 * Sets up the application's Entity Framework Core context. The constructor reads a command timeout
 * from appsettings.json and applies it to the database connection. OnModelCreating adds
 * relationships, delete behaviour, an alternate key and single-column indexes on top of the entity
 * sets declared in RobotizationDbContextBase.
 */
using Master.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;

namespace Master.Data
{
    public class RobotizationDBContext : RobotizationDbContextBase
    {
        public RobotizationDBContext(DbContextOptions<RobotizationDBContext> options) : base(options)
        {
            // The configuration is rebuilt from appsettings.json on every construction, and
            // AddJsonFile without the optional flag throws if that file is absent.
            var configuration = new ConfigurationBuilder()
                       .AddJsonFile("appsettings.json")
                       .Build();

            // Database:CommandTimeout is the setting read. A value of "300" gives a 300 second
            // timeout, while a missing or non-numeric value such as "abc" keeps the default of
            // 180.
            var configurationSection = configuration.GetSection("Database").GetSection("CommandTimeout").Value;
            var commandTimeOut = 180;

            if (configurationSection != null && int.TryParse(configurationSection, out int timeOut))
            {
                commandTimeOut = timeOut;
            }

            Database.SetCommandTimeout(commandTimeOut);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call goes first so that the base conventions are in place before these
            // rules are added.
            base.OnModelCreating(modelBuilder);

            // Deleting a Task also deletes its TaskParams rows.
            modelBuilder.Entity<Models.Task>()
                .HasMany(c => c.TaskParams)
                .WithOne(e => e.Task)
                .OnDelete(DeleteBehavior.Cascade);

            // No OnDelete is given here, so EF's default behaviour applies, which depends on
            // whether the foreign key is nullable.
            modelBuilder.Entity<Models.Data>()
                .HasMany(a => a.TaskParams)
                .WithOne(c => c.Data);

            modelBuilder.Entity<Queue>().HasMany(h => h.QueueItems)
                .WithOne(w => w.Queue);

            // licenseHash becomes an alternate key, so each RobotLicense needs a unique, non-null
            // hash.
            modelBuilder.Entity<RobotLicense>().HasAlternateKey(x => x.licenseHash);

            // FilterSetItems and FilterSetFastItems are two separate relationships, and each item
            // type points back through its own FilterSet navigation.
            modelBuilder.Entity<FilterSet>().HasMany(h => h.FilterSetItems)
                .WithOne(w => w.FilterSet);
            modelBuilder.Entity<FilterSet>().HasMany(h => h.FilterSetFastItems)
                .WithOne(w => w.FilterSet);

            // Each HasIndex creates a separate, non-unique single-column index on a column used to
            // filter or sort.
            modelBuilder.Entity<TaskQueueItem>().HasIndex(e => e.EntryTime);
            modelBuilder.Entity<TaskQueueItem>().HasIndex(e => e.TaskId);
            modelBuilder.Entity<TaskQueueItem>().HasIndex(e => e.TaskQueueId);
            modelBuilder.Entity<TaskQueueItem>().HasIndex(e => e.Status);
            
            modelBuilder.Entity<Audit>().HasIndex(e => e.ActionTime);
            modelBuilder.Entity<Audit>().HasIndex(e => e.Action);
            modelBuilder.Entity<LicenseUtilization>().HasIndex(e => e.UtilizeStartTime);
            modelBuilder.Entity<Logs>().HasIndex(e => e.Level);
            modelBuilder.Entity<Logs>().HasIndex(e => e.Time);
            modelBuilder.Entity<ProcessHistory>().HasIndex(e => e.StartType);
            modelBuilder.Entity<ProcessHistory>().HasIndex(e => e.Status);
            modelBuilder.Entity<ProcessHistory>().HasIndex(e => e.StartTime);
            modelBuilder.Entity<ProcessLog>().HasIndex(e => e.StartTime);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.Status);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.Priority);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.ErrorType);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.CreationTime);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.ProcessStartTime);
            modelBuilder.Entity<QueueItem>().HasIndex(e => e.ProcessEndTime);
            modelBuilder.Entity<TaskHistory>().HasIndex(e => e.StartType);
            modelBuilder.Entity<TaskHistory>().HasIndex(e => e.Status);
            modelBuilder.Entity<TaskHistory>().HasIndex(e => e.StartTime);
        }
    }
}
