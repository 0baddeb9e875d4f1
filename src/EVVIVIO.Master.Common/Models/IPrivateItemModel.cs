/*
 * Contract for models with a private flag, optional access group and creator.
 */
namespace EVVIVIO.Master.Common.Models;

public interface IPrivateItemModel
{
    bool IsPrivate { get; set; }

    long? AccessGroupId { get; set; }

    string CreatedBy { get; set; }
}
