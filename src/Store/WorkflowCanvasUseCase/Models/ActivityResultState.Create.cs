/*
 * Adds a constructor that gives each new result state a fresh Guid through the base record and
 * sets its name, type and optional value.
 */
using EVVIVIO.Master.Workflows.Contracts.Models.Parameters;

namespace Master.Store.WorkflowCanvasUseCase.Models;

public partial record ActivityResultState
{
    public ActivityResultState(string name, ActivityDataTypes type, string value = null) : base(Guid.NewGuid())
    {
        Name = name;
        Type = type;
        Value = value;
    }
}
