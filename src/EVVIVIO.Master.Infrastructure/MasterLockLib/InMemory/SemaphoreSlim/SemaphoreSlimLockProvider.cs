/*
 * Hands out blocking locks by name to the threads of one process. Every lock created for the same
 * name shares one semaphore of count one, so holders of any of them exclude each other until the
 * returned releaser is disposed.
 */
using System.Collections.Concurrent;
using EVVIVIO.Master.Infrastructure.MasterLockLib.Interfaces;

namespace EVVIVIO.Master.Infrastructure.MasterLockLib.InMemory.SemaphoreSlim;

/// <summary>
/// Named locks inside this process: one semaphore per name, kept for the life of the process.
/// </summary>
public class SemaphoreSlimLockProvider : IMasterLockProvider
{
    private readonly ConcurrentDictionary<string, System.Threading.SemaphoreSlim> _semaphores = new();

    public IMasterLock CreateLock(string name) =>
        new SemaphoreSlimLock(_semaphores.GetOrAdd(name, _ => new System.Threading.SemaphoreSlim(1, 1)));

    private sealed class SemaphoreSlimLock(System.Threading.SemaphoreSlim semaphore) : IMasterLock
    {
        public IDisposable Lock()
        {
            // Blocks the calling thread, with no timeout or cancellation, until the current holder
            // releases.
            semaphore.Wait();
            return new Releaser(semaphore);
        }
    }

    private sealed class Releaser(System.Threading.SemaphoreSlim semaphore) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            // Only the first Dispose releases, so disposing twice can't let a second holder in
            // early.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                semaphore.Release();
            }
        }
    }
}
