/*
 * Flat display row: access group, project and status are carried as plain strings, not ids.
 */
namespace Master.ViewModels;

public class WorkDefinitionViewModelTable
{
    public long Id {get;set;}

    public string Name {get;set;}

    public string Description {get;set;}

    public string AccessGroupName {get;set;}

    public string ProjectName {get;set;}

    public string Status {get;set;}
}
