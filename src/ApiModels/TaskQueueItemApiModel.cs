using EVVIVIO.Master.Common.Models.Enums;

namespace Master.ApiModels;

/// <summary>
/// Queue entry summary returned by the API; identifiers and names are nullable, while status and
/// both times are non-nullable value types and so always serialize.
/// </summary>
public record TaskQueueItemApiModel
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
}
