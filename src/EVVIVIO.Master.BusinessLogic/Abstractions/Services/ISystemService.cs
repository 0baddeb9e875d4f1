/*
 * Exposes a single call that requests a .NET garbage collection.
 */
namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

public interface ISystemService
{
    void RequestGCCollect();
}
