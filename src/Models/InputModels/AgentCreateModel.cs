/*
 * Form model for creating an agent; it adds nothing to the shared agent input fields.
 */
namespace Master.Models.InputModels;

public class AgentCreateModel : AgentInputModel
{
    public AgentCreateModel()
    {
        
    }
}
