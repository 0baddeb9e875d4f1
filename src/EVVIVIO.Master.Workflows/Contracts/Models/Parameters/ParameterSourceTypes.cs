namespace EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

public enum ParameterSourceTypes
{
    UndefinedSource,
    UserInput,
    ResultOfPreviousBlock,
    NotSpecifiedSource,
    RpaParameter,
    NotInheritWorkParameter,
    SchedulerWorkItem,
    ScheduleDefinition,
    Queues,
    RolesPermission,
    DataQueues,
    QueueItemStatusProcessing,
    QueueItemPriority,
    EmailFilter,
    HttpRequestMethod,
    HttpContentType,
    Activities,
    PostServerFolders,
    WorkflowParameter,
    MailAccounts,
    SmtpMailAccounts,
    ImapMailAccounts,
}
