/*
 * Template sample input for creating: adds template id and image bytes, empty by default.
 */
namespace EVVIVIO.Master.Common.Models.Idp.BusinessLogic;

public class IdpTemplateSampleModelCreate : IdpTemplateSampleModel
{
    public long TemplateId { get; set; }
    public byte[] TemplateImage { get; set; } = [];
}
