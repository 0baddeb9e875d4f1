/*
 * Agent key as a Guid, login, password, and optional screen width and height.
 */
namespace Master.Models.HostHubModels
{
    public class AgentInfo
    {
        public Guid Key { get; set; }
        public string? Login { get; set; }
        public string? Password { get; set; }
        public int? ScreenWidth { get; set; }
        public int? ScreenHeight { get; set; }
    }
}
