using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Master.Data;

namespace Master.Migrations.PostgreSQL_Migrations
{
    [DbContext(typeof(PostgreSQL_RobotizationDBContext))]
    [Migration("20200924150445_Add_all_Tables_to_PostgreSQL")]
    public partial class Add_all_Tables_to_PostgreSQL : Migration
    {
    }
}
