using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

public class SystemService : ISystemService
{
    /// <summary>
    /// Runs a full garbage collection and compacts the large object heap.
    /// </summary>
    public void RequestGCCollect()
    {
        System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
