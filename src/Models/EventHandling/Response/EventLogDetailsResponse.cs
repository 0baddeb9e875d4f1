using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Models.EventHandling.Response
{
    /// <summary>
    /// Детальная информация о событии с обработчиками
    /// </summary>
    public sealed class EventLogDetailsResponse
    {
        /// <summary>
        /// Id события
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Id типа пользовательского события
        /// </summary>
        public long? CustomEventTypeId { get; set; }

        /// <summary>
        /// Название пользовательского события
        /// </summary>
        public string? CustomEventTypeName { get; set; }

        /// <summary>
        /// Название системного события
        /// </summary>
        public string? SystemEventTypeName { get; set; }

        /// <summary>
        /// JSON данные события
        /// </summary>
        public string EventData { get; set; } = string.Empty;

        /// <summary>
        /// Метаданные события
        /// </summary>
        public string? Metadata { get; set; }

        /// <summary>
        /// Статус выполнения
        /// </summary>
        public EventStatus Status { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Дата обработки
        /// </summary>
        public DateTime? ProcessedDate { get; set; }

        /// <summary>
        /// Ошибка выполнения
        /// </summary>
        public string? Error { get; set; }

        /// <summary>
        /// Id связанной сущности
        /// </summary>
        public long? RelatedEntityId { get; set; }

        /// <summary>
        /// Тип связанной сущности
        /// </summary>
        public string? RelatedEntityType { get; set; }

        /// <summary>
        /// Результат выполнения обработчиков
        /// </summary>
        public List<EventHandlerLogResponse> HandlerLogs { get; set; } = new();
    }

    /// <summary>
    /// Лог выполнения обработчика
    /// </summary>
    public sealed class EventHandlerLogResponse
    {
        /// <summary>
        /// Id записи
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Id подписки
        /// </summary>
        public long EventSubscriptionId { get; set; }

        /// <summary>
        /// Название подписки
        /// </summary>
        public string EventSubscriptionName { get; set; } = string.Empty;

        /// <summary>
        /// Тип обработчика
        /// </summary>
        public EventHandlerTypes HandlerType { get; set; }

        /// <summary>
        /// Статус выполнения
        /// </summary>
        public HandlerExecutionStatus Status { get; set; }

        /// <summary>
        /// Количество попыток выполнения
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Дата начала выполнения
        /// </summary>
        public DateTime StartedDate { get; set; }

        /// <summary>
        /// Дата завершения выполнения
        /// </summary>
        public DateTime? CompletedDate { get; set; }

        /// <summary>
        /// Результат выполнения
        /// </summary>
        public string? Result { get; set; }

        /// <summary>
        /// Ошибка выполнения
        /// </summary>
        public string? Error { get; set; }

        /// <summary>
        /// Время выполнения (рассчитывается как разность между CompletedDate и StartedDate)
        /// </summary>
        public TimeSpan? ExecutionTime { get; set; }
    }
}
