namespace EVVIVIO.Master.BusinessLogic.Abstractions.Cache;

/// <summary>
/// Cache of <typeparamref name="T"/> values. Only registered so far; its members come with the
/// services that use it.
/// </summary>
public interface IMemoryCacheService<T>
{
}
