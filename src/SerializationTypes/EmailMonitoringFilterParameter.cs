/*
 * Pairs a filter name with its value, both as strings.
 */
namespace Master.SerializationTypes
{
    public class EmailMonitoringFilterParameter
    {
        public string FilterName { get; set; }

        public string FilterValue { get; set; }
    }
}
