namespace EVVIVIO.Master.Common.Models.Interfaces;

/// <summary>
/// Names shared by the program's enums.
/// </summary>
public interface IMasterEnum
{
    /// <summary>
    /// The name of the member that stands for "not set"; lists of choices leave it out.
    /// </summary>
    const string Undefined = nameof(Undefined);
}
