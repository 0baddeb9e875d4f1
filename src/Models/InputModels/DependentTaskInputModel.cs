/*
 * Flat view of a task that depends on the edited item, with its group names, project and status.
 */
namespace Master.Models.InputModels
{
    public class DependentTaskInputModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string[] GroupNames { get; set; }
        public string ProjectName { get; set; }
        public string Status { get; set; }
    }
}
