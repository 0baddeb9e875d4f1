namespace EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces;

public interface IMasterLock
{
    /// <summary>
    /// Waits for the lock; disposing the result releases it.
    /// </summary>
    IDisposable Lock();
}
