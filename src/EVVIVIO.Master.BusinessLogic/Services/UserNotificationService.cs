using EVVIVIO.Master.BusinessLogic.Abstractions.Services;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Registered only: its interface declares no members yet, as nothing in the program calls it.
/// </summary>
public class UserNotificationService : IUserNotificationService;
