/*
 * Form model for editing an agent; it inherits every field from the shared agent input model
 * unchanged.
 */
namespace Master.Models.InputModels;

public class AgentEditModel : AgentInputModel
{
    public AgentEditModel()
    {
        
    }
}
