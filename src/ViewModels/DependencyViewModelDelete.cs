/*
 * Reuses every dependency field and validation rule unchanged for deletion.
 */
namespace Master.ViewModels;

public record DependencyViewModelDelete : DependencyViewModel;
