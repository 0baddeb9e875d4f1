/*
 * Reuses every field and validation rule of ProjectVersionViewModelIndex unchanged.
 */
namespace Master.ViewModels;

public class ProjectVersionViewModelCreate : ProjectVersionViewModelIndex
{ }
