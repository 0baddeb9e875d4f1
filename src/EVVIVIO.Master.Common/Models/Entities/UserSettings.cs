/*
 * Per-user interface settings keyed by the user's Guid: which submenus show and whether the
 * navigation bar is collapsed.
 */
namespace EVVIVIO.Master.Common.Models.Entities;

public class UserSettings
{
    public long Id { get; set; }
    public Guid UserId { get; set; }
    public bool ShowAgentSubmenu { get; set; }
    public bool ShowTaskSubmenu { get; set; }
    public bool ShowBpmSubmenu { get; set; }
    public bool ShowRobotLicenseSubmenu { get; set; }
    public bool NavBarCollapsed { get; set; }
}
