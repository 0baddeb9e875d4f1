namespace EVVIVIO.Master.Common.ViewModels;

/// <summary>
/// A user as the users lookup of the filters offers it (the filter field names this type).
/// </summary>
public class AspUserViewModel;
