/*
 * Template sample input for editing, adding the Id it refers to.
 */
namespace EVVIVIO.Master.Common.Models.Idp.BusinessLogic;

public class IdpTemplateSampleModelEdit : IdpTemplateSampleModel
{
    public long Id { get; set; }
}
