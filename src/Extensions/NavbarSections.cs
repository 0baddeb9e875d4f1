/*
 * Navbar sections as enum constants with implicit values starting at zero, so Agent is 0 and
 * UserGroupsFacade is 30.
 */
namespace Master.Extensions
{
    public enum NavbarSections
    {
        /// <summary>
        /// Values follow declaration order, so inserting or reordering members shifts the number of
        /// every later member wherever those numbers are stored or compared.
        /// </summary>
        Agent,
        AgentsMonitoring,
        Host,
        Project,
        ProjectTemplate,
        Dependency,
        WorkDefinition,
        WorkItem,
        WorkItemLog,
        WorkQueue,
        Workflow,
        WorkflowHistory,
        WorkflowLog,
        Scheduler,
        ScheduleType,
        RpaParameter,
        DataQueue,
        IdpProcess,
        IdpTemplate,
        RobotLicense,
        LicenseUtilization,
        Audit,
        EventManagement,
        CustomEventType,
        EventSubscription,
        EventLog,
        Admin,
        UserProfile,
        Settings,
        Process,
        UserGroupsFacade
    }
}
