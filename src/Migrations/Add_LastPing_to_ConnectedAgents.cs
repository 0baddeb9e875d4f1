/*
 * Adds a nullable 64-bit LastPing column to the ConnectedAgents table and records the whole entity
 * model the context has once that column exists. EF Core runs Up when the database moves forward
 * past this migration and Down when it is rolled back below it, so the two methods must stay exact
 * inverses. BuildTargetModel rebuilds every entity, key, index and relationship by string name in
 * two passes: first each entity's columns, keys, indexes and table, then the foreign-key
 * relationships between them. The long? LastPing property declared in that model has to match the
 * bigint column Up creates, or the tooling's picture of the schema drifts from the real database.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Master.Data;

namespace Master.Migrations
{
    /// <summary>
    /// Binds this migration to RobotizationDBContext, so the migrations tooling applies it only
    /// when working against that context type.
    /// </summary>
    [DbContext(typeof(RobotizationDBContext))]
    [Migration("20220815114502_Add_LastPing_to_ConnectedAgents")]
    public class Add_LastPing_to_ConnectedAgents : Migration
    {
        /// <summary>
        /// Because the column allows NULL and no default value is given, every row already in
        /// ConnectedAgents gets NULL and the ALTER succeeds on a table that already has rows. A
        /// non-nullable column with no default would need a value for those rows.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The generic long argument chooses the store type: on SQL Server a long maps to
            // bigint, which matches the long? LastPing property in BuildTargetModel. The returned
            // builder is discarded because no default value or other option is set.
            _ = migrationBuilder.AddColumn<long>(
                name: "LastPing",
                table: "ConnectedAgents",
                nullable: true);
        }

        /// <summary>
        /// Removes the column again. Any LastPing values stored since Up ran are lost, and running
        /// Up afterwards brings the column back with NULL in every row.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the column and table names are needed, because this migration declares no index
            // or constraint on LastPing that would have to be dropped first.
            _ = migrationBuilder.DropColumn(
                name: "LastPing",
                table: "ConnectedAgents");
        }

        /// <summary>
        /// Describes the complete model as it stands after Up, not only the change, and the tooling
        /// compares against this model when it works out what a later migration or a rollback has
        /// to do. Entities are named by string rather than by CLR type, so this description does
        /// not depend on the model classes keeping their current names.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // These model-wide annotations limit identifiers to 128 characters, the SQL Server
            // limit. They also make integer keys IDENTITY columns, so the database assigns Id
            // values on insert.
            _ = modelBuilder
                .HasAnnotation("ProductVersion", "3.0.3")
                .HasAnnotation("Relational:MaxIdentifierLength", 128)
                .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

            // Agent: AgentKey and Name are its only required strings. AgentKey is capped at 36
            // characters and Name at 50, and each limit appears both as the nvarchar length in the
            // table and as max-length metadata in the model.
            _ = modelBuilder.Entity("Master.Models.Agent", b =>
            {
                // This Id pattern repeats in every entity below: an int primary key that SQL
                // Server fills as IDENTITY. A new entity leaves Id at 0, and EF Core reads the
                // generated value back after saving.
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                // IsRequired makes the column NOT NULL. HasColumnType and HasMaxLength both state
                // 36, so the store type and the model's length limit agree.
                _ = b.Property<string>("AgentKey")
                    .IsRequired()
                    .HasColumnType("nvarchar(36)")
                    .HasMaxLength(36);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(300)")
                    .HasMaxLength(300);

                // Groups is unbounded nvarchar(max) text. The same column appears on Data,
                // Project, Queue, RobotLicense, ScheduleType and TaskQueue, and no relationship to
                // the Groups table is configured for any of them.
                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                // A non-nullable bool maps to a NOT NULL bit column, unlike the int? screen sizes
                // below, which accept NULL.
                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("bit");

                _ = b.Property<string>("Login")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                _ = b.Property<string>("Password")
                    .HasColumnType("nvarchar(max)");

                // ScreenHeight and ScreenWidth are both int?, so either column can hold NULL
                // independently of the other.
                _ = b.Property<int?>("ScreenHeight")
                    .HasColumnType("int");

                _ = b.Property<int?>("ScreenWidth")
                    .HasColumnType("int");

                _ = b.Property<bool>("WithCredential")
                    .HasColumnType("bit");

                // HasKey marks Id as the primary key. No constraint name is given, so EF Core
                // derives one from the table name.
                _ = b.HasKey("Id");

                // The table name differs from the entity name (Agent becomes Agents), and it is
                // the table name that AddColumn and DropColumn in Up and Down refer to.
                _ = b.ToTable("Agents");
            });

            // Audit stands alone, with no foreign keys. ChangedObject, Section and User are free
            // text and Action is an int, so nothing in the schema ties an audit row to the record
            // it describes.
            _ = modelBuilder.Entity("Master.Models.Audit", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("Action")
                    .HasColumnType("int");

                // Every DateTime in this model is stored as datetime2. It covers the full .NET
                // DateTime range, so an unset DateTime (year 1) is stored rather than rejected as
                // it would be by the older datetime type.
                _ = b.Property<DateTime>("ActionTime")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("ChangedObject")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("ChangedObjectName")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Comment")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Section")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("User")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("Audits");
            });

            // ConnectedAgent is the entity this migration changes. Properties are listed by name
            // here, while the physical column that Up adds goes at the end of the table.
            _ = modelBuilder.Entity("Master.Models.ConnectedAgent", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("AgentInfo")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("ClientVersion")
                    .HasColumnType("nvarchar(max)");

                // IsAwaitingReconnection and IsBusy are NOT NULL bit columns, so every insert
                // sends a value; EF Core sends false when the property is left at its default.
                _ = b.Property<bool>("IsAwaitingReconnection")
                    .HasColumnType("bit");

                _ = b.Property<bool>("IsBusy")
                    .HasColumnType("bit");

                // LastPing must match the column in Up exactly: a nullable long stored as bigint.
                // It holds a number rather than a DateTime, and nothing in this model says what
                // unit that number uses.
                _ = b.Property<long?>("LastPing")
                    .HasColumnType("bigint");

                _ = b.Property<string>("Name")
                    .HasColumnType("nvarchar(max)");

                // RunningTaskId, TaskHistoryId and TaskQueueItemId are nullable ints with no
                // relationship configured for ConnectedAgent. The database therefore has no
                // foreign key or index for them and accepts any value, including ids whose rows no
                // longer exist.
                _ = b.Property<int?>("RunningTaskId")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskHistoryId")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskQueueItemId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.ToTable("ConnectedAgents");
            });

            // CredentialInfo has two unbounded text columns and a key, with no relationship or
            // length limit configured.
            _ = modelBuilder.Entity("Master.Models.CredentialInfo", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Salt")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("SecretKey")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("CredentialInfos");
            });

            // DashboardSetting is keyed only by Id. User is not unique in this model, so several
            // rows can carry the same User value.
            _ = modelBuilder.Entity("Master.Models.DashboardSetting", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("DashboardSettings")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("User")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("DashboardSettings");
            });

            // The Data entity is stored in a table also named "Data". Key is required and capped
            // at 30 characters, Description and Value are optional and capped at 150, and Type is
            // a NOT NULL int.
            _ = modelBuilder.Entity("Master.Models.Data", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(150)")
                    .HasMaxLength(150);

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                // The limit is enforced by the nvarchar(30) store type. A 31-character Key
                // therefore fails on save in SQL Server instead of being cut to 30.
                _ = b.Property<string>("Key")
                    .IsRequired()
                    .HasColumnType("nvarchar(30)")
                    .HasMaxLength(30);

                _ = b.Property<int>("Type")
                    .HasColumnType("int");

                _ = b.Property<string>("Value")
                    .HasColumnType("nvarchar(150)")
                    .HasMaxLength(150);

                _ = b.HasKey("Id");

                _ = b.ToTable("Data");
            });

            // Group's Name is required, so it is NOT NULL, but it is unbounded and not unique in
            // this model.
            _ = modelBuilder.Entity("Master.Models.Group", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("Groups");
            });

            // LicenseUtilization ties a RobotLicense to the agent, project, task and user that
            // used it over a span of time. Only RobotLicenseID is required; the other links and
            // both times are nullable, so a row can exist with no UtilizeEndTime.
            _ = modelBuilder.Entity("Master.Models.LicenseUtilization", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                // AgentID, ProjectID and TaskID are nullable foreign keys. UserID is plain text
                // with no relationship and gets no index.
                _ = b.Property<int?>("AgentID")
                    .HasColumnType("int");

                _ = b.Property<int?>("ProjectID")
                    .HasColumnType("int");

                // RobotLicenseID is a non-nullable int, which matches the required relationship
                // configured for it further down.
                _ = b.Property<int>("RobotLicenseID")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskID")
                    .HasColumnType("int");

                _ = b.Property<string>("UserID")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<DateTime?>("UtilizeEndTime")
                    .HasColumnType("datetime2");

                _ = b.Property<DateTime?>("UtilizeStartTime")
                    .HasColumnType("datetime2");

                _ = b.HasKey("Id");

                // There is one single-column index for each foreign key, matching the four HasOne
                // calls further down. These indexes let lookups by parent, and cascading deletes,
                // find dependent rows without scanning the table.
                _ = b.HasIndex("AgentID");

                _ = b.HasIndex("ProjectID");

                _ = b.HasIndex("RobotLicenseID");

                _ = b.HasIndex("TaskID");

                _ = b.ToTable("LicenseUtilizations");
            });

            // Every foreign key on Logs is a non-nullable int, and the relationships below make
            // all four required with cascade delete. A log row therefore exists only while its
            // agent, project, task and task history all exist.
            _ = modelBuilder.Entity("Master.Models.Logs", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("AgentID")
                    .HasColumnType("int");

                _ = b.Property<int>("Level")
                    .HasColumnType("int");

                // Message is NOT NULL, so a log with a null message is refused. An empty string is
                // still accepted.
                _ = b.Property<string>("Message")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int>("ProjectID")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskHistoryID")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskID")
                    .HasColumnType("int");

                _ = b.Property<DateTime>("Time")
                    .HasColumnType("datetime2");

                _ = b.HasKey("Id");

                // These four indexes back the four required foreign keys configured for Logs
                // further down.
                _ = b.HasIndex("AgentID");

                _ = b.HasIndex("ProjectID");

                _ = b.HasIndex("TaskHistoryID");

                _ = b.HasIndex("TaskID");

                _ = b.ToTable("Logs");
            });

            // MasterLicense holds one unbounded text column, LicFile. Nothing in the model limits
            // the table to a single row.
            _ = modelBuilder.Entity("Master.Models.MasterLicense", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("LicFile")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("MasterLicenses");
            });

            // This table name is singular, unlike most others here, and raw SQL or later
            // migrations must use "MasterLicenseConfig" exactly as written.
            _ = modelBuilder.Entity("Master.Models.MasterLicenseConfig", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("LicenseUID")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("MasterLicenseConfig");
            });

            // Process has a required Scheme; IsDeleted and CreateDate are NOT NULL columns, and
            // Name is optional.
            _ = modelBuilder.Entity("Master.Models.Process", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<DateTime>("CreateDate")
                    .HasColumnType("datetime2");

                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("bit");

                _ = b.Property<string>("Name")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Scheme")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("Processes");
            });

            // ProcessId is a required foreign key that cascades (see below). DataId has no
            // relationship or index in this model, so the database does not check it against the
            // Data table.
            _ = modelBuilder.Entity("Master.Models.ProcessData", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("DataId")
                    .HasColumnType("int");

                _ = b.Property<int>("ProcessId")
                    .HasColumnType("int");

                // ReferenceCount is a NOT NULL int, and the model puts no range on it.
                _ = b.Property<int>("ReferenceCount")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                // Only ProcessId is indexed, because it is the only foreign key of ProcessData.
                _ = b.HasIndex("ProcessId");

                _ = b.ToTable("ProcessData");
            });

            // ProcessHistory records runs of one Process. EndTime is non-nullable, so a row saved
            // before a run ends still needs some EndTime value.
            _ = modelBuilder.Entity("Master.Models.ProcessHistory", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<DateTime>("EndTime")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("Message")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int>("ProcessId")
                    .HasColumnType("int");

                _ = b.Property<DateTime>("StartTime")
                    .HasColumnType("datetime2");

                _ = b.Property<int>("StartType")
                    .HasColumnType("int");

                _ = b.Property<int>("Status")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProcessId");

                // The table name "ProcessesHistorie" is used exactly as written and is what raw
                // SQL or later migrations must refer to.
                _ = b.ToTable("ProcessesHistorie");
            });

            // ProcessLog belongs to a required ProcessHistory and optionally to a TaskHistory.
            // ParentBlockId is text with no relationship, so the database does not enforce nesting
            // between blocks.
            _ = modelBuilder.Entity("Master.Models.ProcessLog", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("BlockId")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("BlockType")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("DataResult")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<DateTime>("EndTime")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("ParentBlockId")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int>("ProcessHistoryId")
                    .HasColumnType("int");

                _ = b.Property<DateTime>("StartTime")
                    .HasColumnType("datetime2");

                // TaskHistoryId is nullable, so a log entry can belong to a process run with no
                // task history attached.
                _ = b.Property<int?>("TaskHistoryId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProcessHistoryId");

                _ = b.HasIndex("TaskHistoryId");

                _ = b.ToTable("ProcessesLog");
            });

            // ProcessTasks holds join rows between Process and Task, each with a ReferenceCount.
            // Both links are required and cascade, so deleting either end removes the row. No
            // unique index covers (ProcessId, TaskId), so the same pair can be stored twice.
            _ = modelBuilder.Entity("Master.Models.ProcessTasks", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("ProcessId")
                    .HasColumnType("int");

                _ = b.Property<int>("ReferenceCount")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProcessId");

                _ = b.HasIndex("TaskId");

                _ = b.ToTable("ProcessTasks");
            });

            // Project's Name is required and capped at 100 characters, and its Description is
            // optional and capped at 300.
            _ = modelBuilder.Entity("Master.Models.Project", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                // ActiveVersionId is a NOT NULL int with no relationship configured. It is not
                // checked against ProjectVersions, and a new project needs some value for it even
                // before any version exists.
                _ = b.Property<int>("ActiveVersionId")
                    .HasColumnType("int");

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(300)")
                    .HasMaxLength(300);

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("bit");

                _ = b.Property<DateTime>("LastEditDate")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(100)")
                    .HasMaxLength(100);

                _ = b.HasKey("Id");

                _ = b.ToTable("Projects");
            });

            // Each ProjectVersion belongs to one Project through a required, cascading link.
            // EntryPoint is required and capped at 255 characters.
            _ = modelBuilder.Entity("Master.Models.ProjectVersion", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("CreatedBy")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<DateTime>("CreationDate")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("EntryPoint")
                    .IsRequired()
                    .HasColumnType("nvarchar(255)")
                    .HasMaxLength(255);

                _ = b.Property<int>("ProjectID")
                    .HasColumnType("int");

                // ProjectRepository holds raw bytes in a nullable varbinary(max), so a version row
                // can exist without content.
                _ = b.Property<byte[]>("ProjectRepository")
                    .HasColumnType("varbinary(max)");

                _ = b.Property<string>("Version")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProjectID");

                _ = b.ToTable("ProjectVersions");
            });

            // Queue's Name, Description and Groups are all optional, and Name is neither required
            // nor unique.
            _ = modelBuilder.Entity("Master.Models.Queue", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("Queues");
            });

            // Each QueueItem belongs to one Queue through a required, cascading link. It carries
            // its payload as text in Data, with Status stored as an int.
            _ = modelBuilder.Entity("Master.Models.QueueItem", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<DateTime>("CreationTime")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("Data")
                    .HasColumnType("nvarchar(max)");

                // ProcessEndTime is nullable, unlike CreationTime, so an item that has not
                // finished has no end time.
                _ = b.Property<DateTime?>("ProcessEndTime")
                    .HasColumnType("datetime2");

                _ = b.Property<int>("QueueId")
                    .HasColumnType("int");

                _ = b.Property<int>("Status")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("QueueId");

                _ = b.ToTable("QueueItems");
            });

            // RobotLicense has a second key besides Id: licenseHash, configured as an alternate
            // key below.
            _ = modelBuilder.Entity("Master.Models.RobotLicense", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                // Both expiration dates are NOT NULL, and the model does not require
                // ExpirationDateStart to fall before ExpirationDateEnd.
                _ = b.Property<DateTime>("ExpirationDateEnd")
                    .HasColumnType("datetime2");

                _ = b.Property<DateTime>("ExpirationDateStart")
                    .HasColumnType("datetime2");

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("LicenseFile")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("LicenseUID")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .HasColumnType("nvarchar(max)");

                // licenseHash is nvarchar(450) rather than max because it is used as a key. SQL
                // Server limits an index key to 900 bytes and nvarchar uses 2 bytes per character,
                // so 450 × 2 = 900 is the longest length that fits.
                _ = b.Property<string>("licenseHash")
                    .IsRequired()
                    .HasColumnType("nvarchar(450)");

                _ = b.HasKey("Id");

                // The alternate key becomes a unique constraint, so inserting a second license
                // with the same hash fails in the database. Being a key, the value cannot be
                // changed through EF Core once the entity is tracked.
                _ = b.HasAlternateKey("licenseHash");

                _ = b.ToTable("RobotLicenses");
            });

            // ScheduleType requires only Name. CronExpression, CalendarData and CalendarStartTimes
            // are optional text, and nothing in the model links ScheduleMode to which of them is
            // filled.
            _ = modelBuilder.Entity("Master.Models.ScheduleType", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("CalendarData")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("CalendarStartTimes")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("CronExpression")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int>("ScheduleMode")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.ToTable("ScheduleTypes");
            });

            // A Scheduler points at a required ScheduleType and at a Process or a Task, both
            // optional. The model does not require exactly one of ProcessID and TaskID to be set.
            _ = modelBuilder.Entity("Master.Models.Scheduler", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<bool>("IsActive")
                    .HasColumnType("bit");

                // JobId is plain text with no relationship or index.
                _ = b.Property<string>("JobId")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int?>("ProcessID")
                    .HasColumnType("int");

                _ = b.Property<int>("ScheduleTypeID")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskID")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProcessID");

                _ = b.HasIndex("ScheduleTypeID");

                _ = b.HasIndex("TaskID");

                _ = b.ToTable("Schedulers");
            });

            _ = modelBuilder.Entity("Master.Models.Setting", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("SettingType")
                    .HasColumnType("int");

                _ = b.Property<string>("Value")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("Settings");
            });

            // Task's Name is required and capped at 50 characters, and its Description is capped
            // at 300. Each task belongs to a Project and optionally to a TaskQueue.
            _ = modelBuilder.Entity("Master.Models.Task", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(300)")
                    .HasMaxLength(300);

                _ = b.Property<bool>("IsDeleted")
                    .HasColumnType("bit");

                _ = b.Property<bool>("IsDetailedLog")
                    .HasColumnType("bit");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(50)")
                    .HasMaxLength(50);

                _ = b.Property<int>("ProjectID")
                    .HasColumnType("int");

                // TaskQueueId and TaskQueueStartTimeout are both nullable, but only TaskQueueId is
                // a foreign key.
                _ = b.Property<int?>("TaskQueueId")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskQueueStartTimeout")
                    .HasColumnType("int");

                // UsedProjectVersionId has no relationship or index, so it is not checked against
                // ProjectVersions.
                _ = b.Property<int?>("UsedProjectVersionId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("ProjectID");

                _ = b.HasIndex("TaskQueueId");

                _ = b.ToTable("Tasks");
            });

            // TaskAgent holds join rows linking Task and Agent, both required and cascading. No
            // unique index covers the pair, so duplicate links can be stored.
            _ = modelBuilder.Entity("Master.Models.TaskAgent", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("AgentID")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskID")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("AgentID");

                _ = b.HasIndex("TaskID");

                _ = b.ToTable("TaskAgents");
            });

            // Each TaskHistory belongs to one Task through a required, cascading link, and
            // optionally to an Agent and a Process. StartTime and EndTime are both NOT NULL.
            _ = modelBuilder.Entity("Master.Models.TaskHistory", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int?>("AgentID")
                    .HasColumnType("int");

                _ = b.Property<string>("Comment")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("DataResult")
                    .HasColumnType("nvarchar(max)");

                // EndTime is non-nullable here as well, so a history row always carries some end
                // value even while the run is still in progress.
                _ = b.Property<DateTime>("EndTime")
                    .HasColumnType("datetime2");

                _ = b.Property<int?>("ProcessId")
                    .HasColumnType("int");

                _ = b.Property<DateTime>("StartTime")
                    .HasColumnType("datetime2");

                _ = b.Property<int>("StartType")
                    .HasColumnType("int");

                _ = b.Property<int>("Status")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskID")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("AgentID");

                _ = b.HasIndex("ProcessId");

                _ = b.HasIndex("TaskID");

                _ = b.ToTable("TasksHistory");
            });

            // TaskParam links a Data row to a Task under a Name. DataId is required and TaskId is
            // nullable.
            _ = modelBuilder.Entity("Master.Models.TaskParam", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("DataId")
                    .HasColumnType("int");

                _ = b.Property<string>("Name")
                    .HasColumnType("nvarchar(max)");

                // TaskId is nullable even though its relationship below cascades, so a parameter
                // can exist without a task.
                _ = b.Property<int?>("TaskId")
                    .HasColumnType("int");

                _ = b.Property<string>("UserName")
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.HasIndex("DataId");

                _ = b.HasIndex("TaskId");

                _ = b.ToTable("TaskParams");
            });

            // TaskQueue's Name is required, so it is NOT NULL, but it is unbounded and not unique.
            _ = modelBuilder.Entity("Master.Models.TaskQueue", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<string>("Description")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Groups")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<string>("Name")
                    .IsRequired()
                    .HasColumnType("nvarchar(max)");

                _ = b.HasKey("Id");

                _ = b.ToTable("TaskQueues");
            });

            // A TaskQueueItem is an entry for a Task in a TaskQueue. It has optional links to a
            // TaskHistory and a ProcessId, and nullable LastStartTime and ProcessEndTime.
            _ = modelBuilder.Entity("Master.Models.TaskQueueItem", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<DateTime>("EntryTime")
                    .HasColumnType("datetime2");

                _ = b.Property<DateTime?>("LastStartTime")
                    .HasColumnType("datetime2");

                _ = b.Property<DateTime?>("ProcessEndTime")
                    .HasColumnType("datetime2");

                // ProcessId is nullable with no relationship configured, so it is neither indexed
                // nor checked as a foreign key.
                _ = b.Property<int?>("ProcessId")
                    .HasColumnType("int");

                _ = b.Property<string>("ProcessSentParameters")
                    .HasColumnType("nvarchar(max)");

                _ = b.Property<int>("Status")
                    .HasColumnType("int");

                _ = b.Property<int?>("TaskHistoryId")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskId")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskQueueId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("TaskHistoryId");

                _ = b.HasIndex("TaskId");

                _ = b.HasIndex("TaskQueueId");

                _ = b.ToTable("TaskQueueItems");
            });

            // TaskQueueRobotLicense holds join rows between TaskQueue and RobotLicense; both links
            // are required and cascade.
            _ = modelBuilder.Entity("Master.Models.TaskQueueRobotLicense", b =>
            {
                _ = b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("int")
                    .HasAnnotation("SqlServer:ValueGenerationStrategy", Microsoft.EntityFrameworkCore.Metadata.SqlServerValueGenerationStrategy.IdentityColumn);

                _ = b.Property<int>("RobotLicenseId")
                    .HasColumnType("int");

                _ = b.Property<int>("TaskQueueId")
                    .HasColumnType("int");

                _ = b.HasKey("Id");

                _ = b.HasIndex("RobotLicenseId");

                _ = b.HasIndex("TaskQueueId");

                _ = b.ToTable("TaskQueueRobotLicenses");
            });

            // Relationships start here. Calling Entity again with a name used above configures
            // that same entity rather than adding a new one, and every entity named in a HasOne
            // below has already been declared.
            _ = modelBuilder.Entity("Master.Models.LicenseUtilization", b =>
            {
                // This relationship is optional: AgentID is int?, WithMany() names no collection
                // on Agent, and no OnDelete is given, so EF Core's default for optional
                // relationships applies instead of cascade.
                _ = b.HasOne("Master.Models.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentID");

                _ = b.HasOne("Master.Models.Project", "Project")
                    .WithMany()
                    .HasForeignKey("ProjectID");

                // This is LicenseUtilization's only required relationship: deleting a RobotLicense
                // deletes its utilization rows in the database. "LicenseUtilizations" is the
                // inverse collection on RobotLicense.
                _ = b.HasOne("Master.Models.RobotLicense", "RobotLicense")
                    .WithMany("LicenseUtilizations")
                    .HasForeignKey("RobotLicenseID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // This link is optional like the Agent and Project ones above, but Task has an
                // inverse LicenseUtilizations collection.
                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("LicenseUtilizations")
                    .HasForeignKey("TaskID");
            });

            // Each of the four links below is required and cascades, so deleting one agent,
            // project, task or task history removes every log row pointing at it.
            _ = modelBuilder.Entity("Master.Models.Logs", b =>
            {
                // The link is required, so AgentID must reference an existing Agent when a log row
                // is saved.
                _ = b.HasOne("Master.Models.Agent", "Agent")
                    .WithMany("Logs")
                    .HasForeignKey("AgentID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Master.Models.Project", "Project")
                    .WithMany("Logs")
                    .HasForeignKey("ProjectID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Master.Models.TaskHistory", "TaskHistory")
                    .WithMany("Logs")
                    .HasForeignKey("TaskHistoryID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("Logs")
                    .HasForeignKey("TaskID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // ProcessData rows are deleted together with their Process. WithMany() leaves Process
            // without a collection for them.
            _ = modelBuilder.Entity("Master.Models.ProcessData", b =>
            {
                _ = b.HasOne("Master.Models.Process", "Process")
                    .WithMany()
                    .HasForeignKey("ProcessId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a Process removes its ProcessHistories, and through the ProcessLog
            // relationship below also their logs.
            _ = modelBuilder.Entity("Master.Models.ProcessHistory", b =>
            {
                _ = b.HasOne("Master.Models.Process", "Process")
                    .WithMany("ProcessHistories")
                    .HasForeignKey("ProcessId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // A ProcessLog is deleted with its ProcessHistory, while the optional TaskHistory link
            // below has no delete behavior set.
            _ = modelBuilder.Entity("Master.Models.ProcessLog", b =>
            {
                _ = b.HasOne("Master.Models.ProcessHistory", "ProcessHistory")
                    .WithMany("Logs")
                    .HasForeignKey("ProcessHistoryId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // The link is optional, and TaskHistory exposes no collection of process logs.
                _ = b.HasOne("Master.Models.TaskHistory", "TaskHistory")
                    .WithMany()
                    .HasForeignKey("TaskHistoryId");
            });

            // ProcessTasks rows cascade from both sides: deleting a Process or a Task removes the
            // join rows that name it.
            _ = modelBuilder.Entity("Master.Models.ProcessTasks", b =>
            {
                _ = b.HasOne("Master.Models.Process", "Process")
                    .WithMany()
                    .HasForeignKey("ProcessId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany()
                    .HasForeignKey("TaskId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a Project removes all its versions, including their stored repository
            // bytes.
            _ = modelBuilder.Entity("Master.Models.ProjectVersion", b =>
            {
                _ = b.HasOne("Master.Models.Project", "Project")
                    .WithMany("ProjectVersions")
                    .HasForeignKey("ProjectID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a Queue removes all its QueueItems.
            _ = modelBuilder.Entity("Master.Models.QueueItem", b =>
            {
                _ = b.HasOne("Master.Models.Queue", "Queue")
                    .WithMany("QueueItems")
                    .HasForeignKey("QueueId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            _ = modelBuilder.Entity("Master.Models.Scheduler", b =>
            {
                // ProcessID is an optional link with no delete behavior set; Process exposes the
                // inverse Schedulers collection.
                _ = b.HasOne("Master.Models.Process", "Process")
                    .WithMany("Schedulers")
                    .HasForeignKey("ProcessID");

                // ScheduleTypeID is required and cascades, so deleting a ScheduleType deletes
                // every Scheduler that uses it.
                _ = b.HasOne("Master.Models.ScheduleType", "ScheduleType")
                    .WithMany("Schedulers")
                    .HasForeignKey("ScheduleTypeID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // The Task link mirrors the Process link above: it is optional, has no delete
                // behavior set, and Task exposes a Schedulers collection.
                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("Schedulers")
                    .HasForeignKey("TaskID");
            });

            // Deleting a Project cascades to its Tasks, and from each Task on to the rows whose
            // Task link cascades: TaskAgents, TaskHistories, TaskParams, TaskQueueItems,
            // ProcessTasks and Logs.
            _ = modelBuilder.Entity("Master.Models.Task", b =>
            {
                _ = b.HasOne("Master.Models.Project", "Project")
                    .WithMany("Tasks")
                    .HasForeignKey("ProjectID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // TaskQueueId is optional with no delete behavior set, so a Task can exist outside
                // any queue.
                _ = b.HasOne("Master.Models.TaskQueue", "TaskQueue")
                    .WithMany("Tasks")
                    .HasForeignKey("TaskQueueId");
            });

            // Both links cascade, so a TaskAgent row goes away when either its Agent or its Task
            // is deleted.
            _ = modelBuilder.Entity("Master.Models.TaskAgent", b =>
            {
                _ = b.HasOne("Master.Models.Agent", "Agent")
                    .WithMany("TaskAgents")
                    .HasForeignKey("AgentID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("TaskAgents")
                    .HasForeignKey("TaskID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // In TaskHistory, only the Task link is required; the Agent and Process links are
            // optional and set no delete behavior.
            _ = modelBuilder.Entity("Master.Models.TaskHistory", b =>
            {
                _ = b.HasOne("Master.Models.Agent", "Agent")
                    .WithMany()
                    .HasForeignKey("AgentID");

                _ = b.HasOne("Master.Models.Process", "Process")
                    .WithMany("TaskHistories")
                    .HasForeignKey("ProcessId");

                // Deleting a Task removes its TaskHistories, and those deletions cascade on to the
                // Logs rows that reference them.
                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("TaskHistories")
                    .HasForeignKey("TaskID")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            // Deleting a Data row removes every TaskParam that uses it.
            _ = modelBuilder.Entity("Master.Models.TaskParam", b =>
            {
                _ = b.HasOne("Master.Models.Data", "Data")
                    .WithMany("TaskParams")
                    .HasForeignKey("DataId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // This link cascades but is not marked required. TaskId is nullable, so a
                // TaskParam can exist with no Task, yet deleting a Task still deletes the params
                // that point to it.
                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("TaskParams")
                    .HasForeignKey("TaskId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade);
            });

            _ = modelBuilder.Entity("Master.Models.TaskQueueItem", b =>
            {
                // The TaskHistory link is optional, and TaskHistory has no collection of queue
                // items.
                _ = b.HasOne("Master.Models.TaskHistory", "TaskHistory")
                    .WithMany()
                    .HasForeignKey("TaskHistoryId");

                _ = b.HasOne("Master.Models.Task", "Task")
                    .WithMany("TaskQueueItems")
                    .HasForeignKey("TaskId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // Deleting a TaskQueue removes its TaskQueueItems here and its
                // TaskQueueRobotLicenses rows below.
                _ = b.HasOne("Master.Models.TaskQueue", "TaskQueue")
                    .WithMany("TaskQueueItems")
                    .HasForeignKey("TaskQueueId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });

            _ = modelBuilder.Entity("Master.Models.TaskQueueRobotLicense", b =>
            {
                // Deleting a RobotLicense removes its TaskQueueRobotLicenses rows, in the same way
                // as its LicenseUtilizations above.
                _ = b.HasOne("Master.Models.RobotLicense", "RobotLicense")
                    .WithMany("TaskQueueRobotLicenses")
                    .HasForeignKey("RobotLicenseId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();

                // TaskQueueId is required and cascades, which matches the non-nullable int
                // declared for it in the TaskQueueRobotLicense entity above.
                _ = b.HasOne("Master.Models.TaskQueue", "TaskQueue")
                    .WithMany("TaskQueueRobotLicenses")
                    .HasForeignKey("TaskQueueId")
                    .OnDelete(Microsoft.EntityFrameworkCore.DeleteBehavior.Cascade)
                    .IsRequired();
            });
        }
    }
}
