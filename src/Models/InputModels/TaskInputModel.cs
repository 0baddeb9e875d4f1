/*
 * Form model for a task: the task, the ids of chosen agents, and select lists of projects, agents,
 * data and task queues to pick from.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Master.Models.InputModels
{
    public class TaskInputModel
    {
        public Task Task { get; set; }

        [Display(Name = "Agents")]
        public List<int> AgentIds { get; set; }

        public SelectList ProjectsSelectList { get; set; }

        public SelectList AgentsSelectList { get; set; }
        
        public SelectList DataSelectList { get; set; }
        
        public SelectList TaskQueueSelectList { get; set; }
    }
}
