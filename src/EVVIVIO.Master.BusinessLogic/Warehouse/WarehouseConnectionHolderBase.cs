namespace EVVIVIO.Master.BusinessLogic.Warehouse;

/// <summary>
/// An open connection to a warehouse for the files of <typeparamref name="TEntity"/>.
/// </summary>
public abstract class WarehouseConnectionHolderBase<TEntity> : IDisposable
    where TEntity : class
{
    public abstract void Connect();

    /// <summary>
    /// Whether the connection works.
    /// </summary>
    public abstract bool EnsureConnected();

    public abstract void Dispose();
}
