/*
 * Keeps a robotization database context, fetched once from the supplied DbContextInstance when the
 * service is constructed.
 */
using Master.Data;

namespace Master.Services;

public class ProjectsService
{
    private readonly RobotizationDbContextBase _db;

    public ProjectsService(DbContextInstance dbContextInstance)
    {
        _db = dbContextInstance.GetRobotizationDbContext();
    }

    public void UploadProjectVersion()
    {

    }
}
