namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The same business-rule failure as <see cref="Common.Exceptions.BusinessLogicException"/>, for
/// code that imports this namespace; handlers of the base type catch it too.
/// </summary>
public class BusinessLogicException : Common.Exceptions.BusinessLogicException
{
    public BusinessLogicException(string message) : base(message)
    {
    }
}
