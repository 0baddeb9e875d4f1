namespace EVVIVIO.Master.BusinessLogic.Abstractions.Models.Settings;

public class MaintenanceModeParams
{
    /// <summary>
    /// Let running work finish instead of stopping it.
    /// </summary>
    public bool SoftStop { get; set; }

    /// <summary>
    /// Seconds before the hard stop.
    /// </summary>
    public int Delay { get; set; }
}
