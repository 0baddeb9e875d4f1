namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The requested entity does not exist.
/// </summary>
public class EntityNotFoundException : Exception
{
    public EntityNotFoundException()
    {
    }

    public EntityNotFoundException(string message) : base(message)
    {
    }
}
