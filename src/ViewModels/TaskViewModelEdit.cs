/*
 * Adds no members, but record equality still treats it as distinct from other TaskViewModel
 * records.
 */
namespace Master.ViewModels;

public record TaskViewModelEdit : TaskViewModel
{
}
