namespace EVVIVIO.Master.Common.Enums;

/// <summary>
/// Kind of object that still refers to one being deleted.
/// </summary>
public enum ReferenceType
{
    Agent,
    MailAccount,
    Process,
    Queue,
}
