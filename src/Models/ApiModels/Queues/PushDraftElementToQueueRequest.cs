using System.ComponentModel.DataAnnotations;

namespace Master.Models.ApiModels.Queues;

/// <summary>
/// Request body for pushing a draft element into a named queue; QueueName and Data are required by
/// model validation.
/// </summary>
public record PushDraftElementToQueueRequest
{
    /// <summary>
    /// Имя очереди
    /// </summary>
    [Required]
    public string QueueName { get; init; }

    /// <summary>
    /// Данные
    /// </summary>
    /// <remarks>
    /// PhoneNumber - регулярное выражение на проверку в appsettings или <see cref="EVVIVIO.Master.Infrastructure.QueueItemValidator.QueueItemValidatorConstants.PHONE_NUMBER_REGEX">отсюда</see>
    /// </remarks>
    [Required]
    public string Data { get; init; }

    /// <summary>
    /// Data которая позже используется при создании задачи (например PID процесса - нужно положить в Data)
    /// </summary>
    public string InputData { get; init; }
    /// <summary>
    /// Priority defaults to 0 when the caller omits it.
    /// </summary>
    public int Priority { get; init; }

    /// <summary>
    /// Откладывает выполнения элемента очереди на заданную дату
    /// </summary>
    public DateTime? PostponeDate { get; init; }

    /// <summary>
    /// Дата после которой задача выполняться не будут
    /// </summary>
    public DateTime? DeadlineDate { get; init; }

    /// <summary>
    /// Контекст, добавляемый пользователем
    /// </summary>
    public string Comment { get; init; }

    /// <summary>
    /// Внешний идентификатор инициатора заявки для связывания с объектами мастера.
    /// </summary>
    public string Reference { get; init; }

    /// <summary>
    /// Признак, определяющий, является ли Reference уникальным.
    /// </summary>
    public bool IsReferenceUnique { get; init; }

    /// <summary>
    /// Общее дедлайн (в минутах), сколько даётся стечь 
    /// </summary>
    public int? SlaTotal { get; init; }

    /// <summary>
    /// Канал связи пользователя
    /// </summary>
    public string Table { get; set; }
}
