using Master.Models.Common;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Models.EventHandling.Response
{
    /// <summary>
    /// Ответ со списком событий с пагинацией
    /// </summary>
    public sealed class EventLogListResponse : ListResponseBase<EventLogListResponseItem>
    {
        /// <summary>
        /// Empty constructor for deserialization; items and totals come from the base defaults.
        /// </summary>
        public EventLogListResponse()
        {
        }

        /// <summary>
        /// Builds from an already fetched page: items is the page and totalSize is the full count
        /// for paging.
        /// </summary>
        public EventLogListResponse(List<EventLogListResponseItem> items, int totalSize, int pageSize)
            : base(items, totalSize, pageSize, false)
        {
        }
    }

    /// <summary>
    /// Элемент списка событий
    /// </summary>
    public sealed class EventLogListResponseItem
    {
        /// <summary>
        /// Id события
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Название пользовательского события
        /// </summary>
        public string? CustomEventTypeName { get; set; }

        /// <summary>
        /// Название системного события
        /// </summary>
        public string? SystemEventTypeName { get; set; }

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
        /// Тип связанной сущности
        /// </summary>
        public string? RelatedEntityType { get; set; }

        /// <summary>
        /// Id связанной сущности
        /// </summary>
        public long? RelatedEntityId { get; set; }

        /// <summary>
        /// Есть ли ошибки
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Краткая информация об ошибке
        /// </summary>
        public string? ErrorSummary { get; set; }

        /// <summary>
        /// Количество обработчиков
        /// </summary>
        public int HandlersCount { get; set; }

        /// <summary>
        /// Количество успешно выполненных обработчиков
        /// </summary>
        public int SuccessfulHandlersCount { get; set; }

        /// <summary>
        /// Количество обработчиков с ошибками
        /// </summary>
        public int FailedHandlersCount { get; set; }
    }
}
