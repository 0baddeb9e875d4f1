/*
 * Describes one attached file by its id, name with extension and size.
 */
using EVVIVIO.Master.Common.Extensions;

namespace Master.ViewModels.DataQueueItems
{
    public class AttachmentFileViewModel
    {
        public long Id { get; set; }

        public string NameWithExtension { get; set; }
        public long Size { get; set; }
    }
}
