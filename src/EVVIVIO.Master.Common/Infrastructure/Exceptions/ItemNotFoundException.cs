namespace EVVIVIO.Master.Common.Infrastructure.Exceptions;

/// <summary>
/// The requested item does not exist.
/// </summary>
public class ItemNotFoundException : Exception
{
    public ItemNotFoundException()
    {
    }

    public ItemNotFoundException(string message) : base(message)
    {
    }
}
