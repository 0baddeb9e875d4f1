/*
 * Maps an XML Params root in a fixed data-contract namespace to an array of Parameter elements.
 * Each element is read into a name, a default value expression, a description and a type string.
 */
using System.Xml.Serialization;

namespace Master.SerializationTypes
{
    [XmlRoot("Params", Namespace = "http://schemas.datacontract.org/2004/07/BR.Logic")]
    public class ProjectParameters
    {
        [XmlElement("Parameter")]
        public ProjectParameter[] Parameters { get; set; }
    }

    public class ProjectParameter
    {
        public string Name { get; set; }

        public string DefaultValueExpression { get; set; }

        public string Description { get; set; }

        public string TypeString { get; set; }
    }
}
