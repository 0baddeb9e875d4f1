namespace EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces;

/// <summary>
/// Named locks, held in this process or across the cluster.
/// </summary>
public interface IMasterLockProvider
{
    IMasterLock CreateLock(string name);
}
