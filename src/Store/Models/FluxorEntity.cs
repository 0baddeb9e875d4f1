namespace Master.Store.Models
{
    /// <summary>
    /// Entity for use in Fluxor EntityContainer
    /// </summary>
    /// <typeparam name="TKey">Type with which the record is identified</typeparam>
    public abstract record FluxorEntity<TKey>(TKey Id)
        where TKey : IEquatable<TKey>;
}
