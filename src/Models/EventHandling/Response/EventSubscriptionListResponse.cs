using Master.Models.Common;
using EVVIVIO.Master.EventHandling.Abstractions.Enums;

namespace Master.Models.EventHandling.Response
{
    /// <summary>
    /// Ответ со списком подписок на события
    /// </summary>
    public sealed class EventSubscriptionListResponse : ListResponseBase<EventSubscriptionListResponseItem>
    {
        /// <summary>
        /// Parameterless constructor for serializers; the base holds the default state.
        /// </summary>
        public EventSubscriptionListResponse()
        {
        }

        /// <summary>
        /// Items is the current page and totalSize the full count; the third base argument is
        /// always false.
        /// </summary>
        public EventSubscriptionListResponse(List<EventSubscriptionListResponseItem> items, int totalSize,
            int pageSize)
            : base(items, totalSize, pageSize, false)
        {
        }
    }

    /// <summary>
    /// Элемент списка подписок на события
    /// </summary>
    public sealed class EventSubscriptionListResponseItem
    {
        /// <summary>
        /// Id подписки
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Название подписки
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Описание
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Автор
        /// </summary>
        public string? Author { get; set; }

        /// <summary>
        /// Тип события
        /// </summary>
        public string? EventType { get; set; }

        /// <summary>
        /// Активна ли подписка
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Тип обработчика
        /// </summary>
        public string? HandlerType { get; set; }

        /// <summary>
        /// Группа доступа
        /// </summary>
        public string? AccessGroup { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Дата модификации
        /// </summary>
        public DateTime? ModifiedOn { get; set; }
    }
}
