namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The item is still referenced by other items, so it cannot be deleted.
/// </summary>
public class ReferenceDeletionException : Exception
{
    public ReferenceDeletionException()
    {
    }

    public ReferenceDeletionException(string message) : base(message)
    {
    }
}
