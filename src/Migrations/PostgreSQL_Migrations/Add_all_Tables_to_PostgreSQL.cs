/*
 * Reverts this PostgreSQL migration by dropping sixteen tables in a fixed order through EF Core's
 * MigrationBuilder, which EF Core runs when the migration is rolled back.
 */
using Master.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Master.Migrations.PostgreSQL_Migrations
{
    public partial class Add_all_Tables_to_PostgreSQL : Migration
    {
        /// <summary>
        /// Each DropTable call queues one drop operation, and the operations run in the order
        /// listed here, so a table must come after any table whose foreign keys point at it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // EF Core quotes these names as identifiers, so each must match the created table's
            // exact case in PostgreSQL.
            migrationBuilder.DropTable(
                name: "Audits");

            migrationBuilder.DropTable(
                name: "CredentialInfos");

            migrationBuilder.DropTable(
                name: "Groups");

            migrationBuilder.DropTable(
                name: "Logs");

            migrationBuilder.DropTable(
                name: "ProcessesLog");

            migrationBuilder.DropTable(
                name: "ScheduleDays");

            migrationBuilder.DropTable(
                name: "Schedulers");

            migrationBuilder.DropTable(
                name: "TaskParams");

            migrationBuilder.DropTable(
                name: "TasksHistory");

            migrationBuilder.DropTable(
                name: "ProcessesHistorie");

            migrationBuilder.DropTable(
                name: "ScheduleTypes");

            migrationBuilder.DropTable(
                name: "Data");

            migrationBuilder.DropTable(
                name: "Tasks");

            migrationBuilder.DropTable(
                name: "Processes");

            migrationBuilder.DropTable(
                name: "Agents");

            migrationBuilder.DropTable(
                name: "Projects");
        }
    }
}
