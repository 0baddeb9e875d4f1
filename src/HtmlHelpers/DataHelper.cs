using EVVIVIO.Master.Common.ViewModels.BlazorComponents;

namespace Master.HtmlHelpers
{
    /// <summary>
    /// The periods the monitoring page offers.
    /// </summary>
    public static class DataHelper
    {
        private static readonly DatePeriod[] DatePeriods =
        [
            new DatePeriod(DatePeriodEnum.CURRENT_DAY, 24),
        ];

        /// <summary>
        /// The periods for the period combo box, in display order.
        /// </summary>
        public static List<DatePeriod> CreateDatePeriodComboBoxData() => DatePeriods.ToList();

        /// <summary>
        /// The period of the given id; the first period when the id is unset or unknown.
        /// </summary>
        public static DatePeriod GetDatePeriodById(DatePeriodEnum? id)
        {
            return DatePeriods.FirstOrDefault(p => p.Period == id) ?? DatePeriods[0];
        }
    }
}
