using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

/// <summary>
/// Same fields as the queue entry summary plus finish time and comment, so the two records must be
/// kept in step by hand.
/// </summary>
public record TaskQueueItemTaskInfoApiModel
{
    /// <summary>
    /// Идентификатор записи в очереди заданий
    /// </summary>
    public int? TaskQueueItemId { get; init; }

    /// <summary>
    /// Id шаблона задания
    /// </summary>
    public int? TaskId { get; init; }

    /// <summary>
    /// Название шаблона задания
    /// </summary>
    public string? TaskName { get; init; }

    /// <summary>
    /// Статус записи в очереди заданий
    /// </summary>
    public TaskQueueItemStatus TaskQueueItemStatus { get; init; }

    /// <summary>
    /// Время создания записи
    /// </summary>
    public DateTime EntryTime { get; init; }

    /// <summary>
    /// Время последнего запуска задания
    /// </summary>
    public DateTime LastStartTime { get; init; }

    /// <summary>
    /// Id исполнителя, назначенного на задание
    /// </summary>
    public int? AgentId { get; init; }

    /// <summary>
    /// Название исполнителя, назначенного на задание
    /// </summary>
    public string? AgentName { get; init; }

    /// <summary>
    /// Id выполнения задания. Отображается, если задание было исполнено
    /// </summary>
    public int? TaskHistoryId { get; init; }

    /// <summary>
    /// Время окончания задания
    /// </summary>
    public DateTime FinishTime { get; init; }

    /// <summary>
    /// Комментарий к процессу
    /// </summary>
    public string? Comment { get; init; }
}
