/*
 * Adds no members; it carries all TaskViewModel properties, including the constructor-initialized
 * lists.
 */
namespace Master.ViewModels;

public record TaskViewModelCreate : TaskViewModel
{
}
