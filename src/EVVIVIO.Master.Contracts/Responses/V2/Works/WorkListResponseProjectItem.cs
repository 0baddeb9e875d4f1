/*
 * Names a project by Id and Name inside a work list response.
 */
namespace EVVIVIO.Master.Contracts.Responses.V2.Works;

public class WorkListResponseProjectItem
{
    public long Id { get; set; }

    public string Name { get; set; } = null!;
}
