/*
 * Input naming the access group whose data list is asked for.
 */
namespace Master.ApiModels;

public class GetDataListByGroupApiInput
{
    public string AccessGroupName { get; set; } = null!;
}
