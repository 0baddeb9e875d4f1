/*
 * Holds an email's subject, body, senders, receivers and copied-to list, each stored as a single
 * string.
 */
namespace Master.SerializationTypes
{
    public class EmailMessageData
    {
        public string Subject { get; set; }

        public string MessageBody { get; set; }

        public string Senders { get; set; }

        public string Receivers { get; set; }
        
        public string CopiedTo { get; set; }
    }
}
