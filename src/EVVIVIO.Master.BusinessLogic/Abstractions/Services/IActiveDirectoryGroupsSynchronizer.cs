/*
 * A single entry point, with no arguments, for synchronizing groups with Active Directory.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface IActiveDirectoryGroupsSynchronizer
{
    Task SynchronizeGroupsAsync();
}
