namespace EVVIVIO.Master.Workflows.Activities;

public interface IActivity
{
    public enum Status
    {
        Undefined
    }
}
