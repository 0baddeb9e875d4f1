/*
 * Payload that BlocksHelper builds to start a task: the parameter list plus screen size, agent
 * credentials, a detailed-log flag and a task id. The credentials default to empty strings, not
 * null.
 */
using System.Collections.Generic;
namespace Master.SerializationTypes
{
    public class ParamsForSend
    {
        public List<ComplexTaskParameters> TaskParameters { get; set; }

        public int ScreenWidth { get; set; }

        public int ScreenHeight { get; set; }

        public string AgentLogin { get; set; } = "";

        public string AgentPassword { get; set; } = "";

        public bool IsDetailedLog { get; set; }
        
        public int TaskId { get; set; }
    }
}
