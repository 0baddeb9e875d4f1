using Microsoft.AspNetCore.Razor.Hosting;

// The compiled views of this folder stand for the .cshtml of the paths they name; MVC finds a
// compiled view through this assembly attribute, as it finds the views Razor compiles itself.
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WorkDefinitions_Delete), "mvc.1.0.view", "/Views/WorkDefinitions/Delete.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_IdpProcesses_Details), "mvc.1.0.view", "/Views/IdpProcesses/Details.cshtml")]
[assembly: RazorCompiledItem(typeof(AspNetCoreGeneratedDocument.Views_WorkflowHistories_Index), "mvc.1.0.view", "/Views/WorkflowHistories/Index.cshtml")]
