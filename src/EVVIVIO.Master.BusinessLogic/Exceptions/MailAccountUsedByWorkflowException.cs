namespace EVVIVIO.Master.BusinessLogic.Exceptions;

/// <summary>
/// The mail account is used by a workflow, so the change is refused.
/// </summary>
public class MailAccountUsedByWorkflowException : Exception
{
    public MailAccountUsedByWorkflowException()
    {
    }

    public MailAccountUsedByWorkflowException(string message) : base(message)
    {
    }
}
