/*
 * Carries one named, typed task parameter whose value is a string.
 */
namespace Master.SerializationTypes
{
    public class ComplexTaskParameters
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string DataType { get; set; }
    }
}
