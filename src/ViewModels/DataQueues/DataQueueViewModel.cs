using EVVIVIO.Master.Common.Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace Master.ViewModels.DataQueues
{
    /// <summary>
    /// Shared queue form fields; the create, edit and delete screens only add to it.
    /// </summary>
    public class DataQueueViewModel
    {
        /// <summary>
        /// Systémový identifikátor fronty
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Název fronty
        /// </summary>
        [Display(Name = nameof(Name))]
        public string Name { get; set; }

        /// <summary>
        /// Popis fronty
        /// </summary>
        [Display(Name = nameof(Description))]
        public string Description { get; set; }

        /// <summary>
        /// Maximální doba zpracování položky [minuty]
        /// </summary>
        [Display(Name = "Queue_MaxProcessingTime")]
        public int MaxProcessingTime { get; set; }

        /// <summary>
        /// Maximální životnost položky od jejího vložení do fronty [minuty]
        /// </summary>
        [Display(Name = "Queue_MaxExecutionTime")]
        public int MaxExecutionTime { get; set; }

        /// <summary>
        /// Povolí opakované zpracování položek ve frontě
        /// </summary>
        [Display(Name = "Queue_UseRetries")]
        public bool UseRetries { get; set; }

        /// <summary>
        /// Maximální počet pokusů o zpracování položky
        /// </summary>
        [Display(Name = "Queue_MaxRetries")]
        public int MaxRetries { get; set; }

        /// <summary>
        /// Doba, po kterou je položka pro zpracování nedostupná po neúspěšném pokusu o zpracování [minuty]
        /// </summary>
        [Display(Name = "Queue_RetryDelay")]
        public int RetryDelay { get; set; }

        /// <summary>
        /// Umístit kód pro příští spuštění na konec fronty
        /// </summary>
        [Display(Name = "Queue_PutRetriedElementsAtTheEnd")]
        public bool PutRetriedElementsAtTheEnd { get; set; }

        /// <summary>
        /// Povolit unikátnost datové položky ve frontě
        /// </summary>
        [Display(Name = "Queue_UseUniqueStrategy")]
        public bool UseUniqueStrategy { get; set; }

        /// <summary>
        /// Jaké statusy jsou kontrolovány (prázdné = všechny)
        /// </summary>
        public string UniqueStatuses { get; set; }

        /// <summary>
        /// Po vyčerpání možnosti zaínout výchozí datovou položku zpracovávat uložit chybu jako
        /// </summary>
        [Display(Name = "Queue_FailedQueueItemErrorType")]
        public QueueItemErrorType? FailedQueueItemErrorType { get; set; }

        /// <summary>
        /// Maximální čas z daty zpracované položky fronty v minutách
        /// </summary>
        [Display(Name = "Queue_SlaTotal")]
        public int? SlaTotal { get; set; }

        /// <summary>
        /// Access group the queue belongs to; null leaves it unassigned.
        /// </summary>
        public long? AccessGroupId { get; set; }
    }
}
