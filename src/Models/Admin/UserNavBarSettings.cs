namespace Master.Models.Admin;

/// <summary>
/// Модель состояния пунктов навигационного меню для пользователя.
/// </summary>
public class UserNavBarSettings
{
    /// <summary>
    /// Id пользователя.
    /// </summary>
    public Guid UserId { get; set; }
    /// <summary>
    /// Состояние пункта <i>Агент и Группы ресурсов</i>.
    /// </summary>
    public bool ShowAgentSubmenu { get; set; }
    /// <summary>
    /// Состояние пункта <i>Задачи</i>.
    /// </summary>
    public bool ShowTaskSubmenu { get; set; }
    /// <summary>
    /// Состояние пункта <i>Роботы в BPM</i>.
    /// </summary>
    public bool ShowBpmSubmenu { get; set; }
    /// <summary>
    /// Состояние пункта <i>Пользователи</i>.
    /// </summary>
    public bool ShowIdpSubmenu { get; set; }
    /// <summary>
    /// Состояние пункта <i>Лицензии роботов</i>.
    /// </summary>
    public bool ShowRobotLicenseSubmenu { get; set; }
}
