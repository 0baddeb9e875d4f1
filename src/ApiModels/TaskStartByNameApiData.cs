namespace Master.ApiModels;

/// <summary>
/// Параметры запуска задания по названию
/// </summary>
public class TaskStartByNameApiData
{
    /// <summary>
    /// Название задания для запуска
    /// </summary>
    public string? TaskName { get; set; }
}
