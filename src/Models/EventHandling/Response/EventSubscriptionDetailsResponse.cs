using Master.Models.Common;
using EVVIVIO.Master.EventHandling.Contracts.Models;

namespace Master.Models.EventHandling.Response
{
    /// <summary>
    /// Ответ с деталями подписки на событие
    /// </summary>
    public sealed record EventSubscriptionDetailsResponse : EventSubscriptionApiModel
    {
        /// <summary>
        /// Id подписки
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Дата создания
        /// </summary>
        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// Создано
        /// </summary>
        public string CreatedBy { get; set; } = string.Empty;

        /// <summary>
        /// Дата модификации
        /// </summary>
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Модифицировано
        /// </summary>
        public string? ModifiedBy { get; set; }
    }
}
