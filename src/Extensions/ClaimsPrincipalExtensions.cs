/*
 * Builds a map from each navigation bar section to whether the caller holds at least one of the
 * permissions that section demands. Permissions arrive as enum values and are compared by name
 * against the string lists in the static DemandPermissionForSections table, so enum member names
 * must match those strings exactly. Every section in the table appears in the result, and a
 * section with no matching permission maps to false.
 */
using System.Security.Claims;
using EVVIVIO.Master.Common.Enums;

namespace Master.Extensions;

internal static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Checks if user has permission to specific section
    /// </summary>
    /// <param name="user"></param>
    /// <param name="userPermissions"></param>
    /// <returns></returns>
    public static Dictionary<NavbarSections, bool> GetNavBarSectionRights(this ClaimsPrincipal user, List<PermissionEnum> userPermissions)
    {
        // Converting to names lets Contains compare against the table's strings; for example, a
        // member named HostRead becomes "HostRead".
        var list = userPermissions.Select(s => s.ToString()).ToList();

        Dictionary<NavbarSections, bool> sections = new Dictionary<NavbarSections, bool>();

        foreach (var section in DemandPermissionForSections)
        {
            // Seeding false ensures that sections the user cannot see still appear in the result.
            // Keys come from a dictionary, so Add never meets a duplicate here.
            sections.Add(section.Key, false);
            foreach (string item in section.Value)
            {
                // One match is enough: Admin becomes true if the list holds only "AdminHostRead",
                // and the break skips the remaining names. Contains is a linear scan, so cost
                // grows with permissions times demanded names.
                if (list.Contains(item))
                {
                    sections[section.Key] = true;
                    break;
                }
            }
        }
        return sections;
    }

    /// <summary>
    /// Each section lists permission names, and holding any one of them grants it. EventManagement
    /// opens when the read permission of any of its three child sections (custom event types,
    /// subscriptions, logs) is held.
    /// </summary>
    public static Dictionary<NavbarSections, string[]> DemandPermissionForSections = new Dictionary<NavbarSections, string[]>
        {
            { NavbarSections.Agent, new string[] { "AgentRead" } },
            { NavbarSections.AgentsMonitoring, new string[] { "AgentRead" } },
            { NavbarSections.Host, new string[] { "HostRead" } },
            { NavbarSections.Project, new string[] { "ProjectRead" } },
            { NavbarSections.ProjectTemplate, new string[] { "ProjectTemplateRead" } },
            { NavbarSections.Dependency, new string[] { "DependencyRead" } },
            { NavbarSections.WorkDefinition, new string[] { "WorkDefinitionRead" } },
            { NavbarSections.WorkItem, new string[] { "WorkItemRead" } },
            { NavbarSections.WorkItemLog, new string[] { "WorkItemLogRead" } },
            { NavbarSections.WorkQueue, new string[] { "WorkQueueRead" } },
            { NavbarSections.Workflow, new string[] { "WorkflowRead" } },
            { NavbarSections.WorkflowHistory, new string[] { "WorkflowHistoryRead" } },
            { NavbarSections.WorkflowLog, new string[] { "WorkflowLogRead" } },
            { NavbarSections.Scheduler, new string[] { "SchedulerRead" } },
            { NavbarSections.ScheduleType, new string[] { "ScheduleTypeRead" } },
            { NavbarSections.RpaParameter, new string[] { "RpaParameterRead" } },
            { NavbarSections.DataQueue, new string[] { "DataQueueRead" } },
            { NavbarSections.IdpProcess, new string[] { "IdpProcessRead" } },
            { NavbarSections.IdpTemplate, new string[] { "IdpTemplateRead" } },
            { NavbarSections.RobotLicense, new string[] { "RobotLicenseRead" } },
            { NavbarSections.LicenseUtilization, new string[] { "LicenseUtilizationRead"} },
            { NavbarSections.EventManagement, new string[] { "CustomEventTypeRead", "EventSubscriptionRead", "EventLogRead"}},
            { NavbarSections.CustomEventType, new string[] { "CustomEventTypeRead"}},
            { NavbarSections.EventSubscription, new string[] { "EventSubscriptionRead"}},
            { NavbarSections.EventLog, new string[] { "EventLogRead"}},
            { NavbarSections.Audit, new string[] { "AuditRead" } },
            { NavbarSections.Admin, new string[] { "AdminUsersRead", "AdminHistoryRead", "AdminRolesRead", "AdminGroupsRead", "AdminMaintenanceRead", "AdminMasterLicenseRead", "AdminSettingsRead", "WarehouseSettingsRead", "UserGroupsRead", "AdminAgentGroupRead", "AdminAgentRead", "AdminHostRead" } },
            { NavbarSections.UserProfile, new string[] { "UserProfileRead" } },
            { NavbarSections.Settings, new string[] { "SettingsRead" } },
            { NavbarSections.UserGroupsFacade, new string[] { "UserGroupsFacadeRead","UserGroupsFacadeUpdate" } },
        };
}
