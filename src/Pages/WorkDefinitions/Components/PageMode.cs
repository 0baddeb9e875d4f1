/*
 * Four page modes, with Details as zero, the default value.
 */
namespace Master.Pages.WorkDefinitions.Components;

public enum PageMode
{
    Details,
    Edit,
    Create,
    Work
}
