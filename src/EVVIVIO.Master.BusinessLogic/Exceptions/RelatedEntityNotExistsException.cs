namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// An item that the request refers to does not exist.
/// </summary>
public class RelatedEntityNotExistsException : Exception
{
    public RelatedEntityNotExistsException(string message) : base(message)
    {
    }

    public RelatedEntityNotExistsException(long entityId, string entityName)
        : base($"{entityName} with the specified Id: {entityId} does not exist")
    {
    }
}
