namespace EVVIVIO.Master.BusinessLogic.Abstractions.Services;

/// <summary>
/// A stored entity whose versions each keep a file.
/// </summary>
public interface IVersionedStoredEntityService<TEntity, TVersion>
    where TEntity : class
    where TVersion : class
{
    Task<Stream> GetFileAsync(TVersion version);
}
