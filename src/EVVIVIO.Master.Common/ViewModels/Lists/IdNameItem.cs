namespace EVVIVIO.Master.Common.ViewModels.Lists;

/// <summary>
/// A related item shown in a list row by its name, such as the access group or the host of the row.
/// </summary>
public record IdNameItem(long? Id, string Name);
